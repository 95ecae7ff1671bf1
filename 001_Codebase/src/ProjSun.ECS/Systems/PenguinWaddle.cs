using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using ProjSun.ECS.Components;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// Procedural Waddle: Applies cross-axis oscillation to entity orientation as the entity walks.
    /// MUST run in SimulationSystemGroup after PenguinMovementSystem because it modifies the transform rotation directly based on Direction.
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PenguinMovementSystem))]
    public partial struct PenguinWaddle : ISystem
    {
        private const float WaddleWidth = 0.2f; // Max sideways offset of the up vector for side-to-side tilt
        private const float WaddleRate = 15f;   // Speed multiplier for waddling

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            if (!SystemAPI.TryGetSingleton<LevelLoadState>(out var loadState) || !loadState.IsTerrainReady)
                return;

            // While the tutorial pauses simulation, progress freezes but the transform is still
            // written, so penguins hold their current pose.
            bool animateWaddle = !SystemAPI.TryGetSingleton<TutorialRuntimeState>(out var tutorialState) ||
                                 tutorialState.AllowPenguinSimulation;

            var job = new WaddleJob
            {
                DeltaTime = state.WorldUnmanaged.Time.DeltaTime,
                AnimateWaddle = animateWaddle
            };
            state.Dependency = job.ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        [WithAll(typeof(PenguinTag))]
        private partial struct WaddleJob : IJobEntity
        {
            public float DeltaTime;
            public bool AnimateWaddle;

            private void Execute(
                ref LocalToWorld transform, 
                in LogicalPosition position,
                in PenguinHeading direction,
                ref PenguinAnimation animation,
                in LocalTerrainHeight terrainHeight,
                in PenguinScale scale,
                in PenguinState state)
            {
                // Reconstruct world position from flat 2D position + local terrain height
                float3 worldPos = new float3(position.Value.x, terrainHeight.Value, position.Value.z);
                
                float3 forward;
                quaternion rotation;

                if (state.IsInWater)
                {
                    // Swimming: point upwards and use the heading as the up axis
                    float3 downDir = new float3(0, -1, 0);
                    float3 surfaceNormal = direction.Direction;
                    
                    // The water branch returns before WaddleProgress advances, so swimming
                    // penguins keep their waddle phase.
                    rotation = quaternion.LookRotation(-downDir, surfaceNormal);
                    transform.Value = float4x4.TRS(worldPos, rotation, scale.Value);
                    return;
                }

                if (AnimateWaddle)
                {
                    // A per-penguin rate of 1 advances 15 radians per second, about 2.4 waddle
                    // cycles per second.
                    animation.WaddleProgress += DeltaTime * animation.WaddleRate * WaddleRate;
                }
                
                forward = math.normalizesafe(direction.Direction, new float3(0, 0, 1));
                // Perpendicular to forward in XZ: forward (0,0,1) gives (-1,0,0).
                float3 right = new float3(-forward.z, 0, forward.x);
                
                // Triangle wave from -1 to 1
                float triangleWave = math.abs(math.frac(animation.WaddleProgress / math.PI2) * 2 - 1) * 2 - 1;
                
                // The 0.2 offset tilts the up vector by at most about 11.3 degrees.
                float3 leanNormal = new float3(0, 1, 0) + WaddleWidth * right * triangleWave;
                leanNormal = math.normalizesafe(leanNormal, new float3(0, 1, 0));
                leanNormal = math.normalize(leanNormal);

                // The local +Z axis is aimed opposite the heading.
                rotation = quaternion.LookRotationSafe(-forward, leanNormal);
                
                transform.Value = float4x4.TRS(worldPos, rotation, scale.Value);
            }
        }
    }
}
