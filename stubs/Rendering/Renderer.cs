// Stand-in for Unity's renderers (Renderer, MeshRenderer, LineRenderer) and MeshFilter: they keep their settings,
// materials and line points, and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }

    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }

    public enum RenderQueue
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        GeometryLast = 2500,
        Transparent = 3000,
        Overlay = 4000,
    }
}

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }

    public enum LineAlignment { View, TransformZ }

    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    /// <summary>
    /// Unity's Renderer also has materials, bounds and isVisible, which this stub lacks.
    /// </summary>
    public class Renderer : Component
    {
        private Material _instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        // This renderer's own copy of the shared material, made on first use (and again if the shared one changes).
        public Material material
        {
            get
            {
                if (sharedMaterial == null)
                {
                    return null;
                }
                if (!ReferenceEquals(_instance, sharedMaterial))
                {
                    _instance = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    sharedMaterial = _instance;
                }
                return _instance;
            }
            set
            {
                sharedMaterial = value;
            }
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Unity's MeshFilter has mesh and sharedMesh; here the class is empty.
    /// </summary>
    public class MeshFilter : Component
    {
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> _positions = new List<Vector3> { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;
        public float widthMultiplier { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        // Growing keeps the points there are and adds points at the origin; shrinking drops the last ones.
        public int positionCount
        {
            get => _positions.Count;
            set
            {
                int count = System.Math.Max(0, value);
                if (count < _positions.Count)
                {
                    _positions.RemoveRange(count, _positions.Count - count);
                }
                while (_positions.Count < count)
                {
                    _positions.Add(Vector3.zero);
                }
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Count)
            {
                Debug.LogError($"LineRenderer.SetPosition: index {index} is out of bounds (positionCount {_positions.Count}).");
                return;
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Count)
            {
                Debug.LogError($"LineRenderer.GetPosition: index {index} is out of bounds (positionCount {_positions.Count}).");
                return Vector3.zero;
            }
            return _positions[index];
        }
    }
}
