// Stand-in for Unity.Entities' EntityCommandBuffer: structural changes recorded now, played back later
// (by EndSimulationEntityCommandBufferSystem at the end of the simulation group).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public sealed class EntityCommandBuffer : IDisposable
    {
        private readonly List<Action<EntityManager>> _commands = new List<Action<EntityManager>>();

        public EntityCommandBuffer(Allocator allocator)
        {
        }

        public struct ParallelWriter
        {
            internal EntityCommandBuffer Buffer;

            /// <summary>
            /// The sort key is ignored: commands play back in recorded order, not sorted by key as
            /// in Unity.
            /// </summary>
            public void DestroyEntity(int sortKey, Entity entity) => Buffer.DestroyEntity(entity);
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter { Buffer = this };

        public void DestroyEntity(Entity entity)
        {
            _commands.Add(entityManager => entityManager.DestroyEntity(entity));
        }

        public void Playback(EntityManager entityManager)
        {
            foreach (Action<EntityManager> command in _commands)
            {
                command(entityManager);
            }

            _commands.Clear();
        }

        public void Dispose()
        {
            _commands.Clear();
        }
    }
}
