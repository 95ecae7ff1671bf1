/*
 * Holds one placement preview: the influencer kind, pose, footprint, effect radius and whether the
 * spot is valid.
 */
using ProjSun.ECS;
using ProjSun.ECS.Components;
using UnityEngine;

namespace ProjSun.Gameplay
{
    internal struct PlacementPreviewData
    {
        public InfluencerKind Kind;
        public Vector3 Position;
        public Quaternion Rotation;
        public PlacementFootprint Footprint;
        public float EffectRadius;
        public bool IsValid;
    }
}
