using UnityEngine;

namespace ProjSun.ECS.Authoring {
    // A terrain piece of the level: a polygon in local XZ, read by TerrainSystem and the placement input.
    // Lives in the scene itself (not baked).
    public class Terrain : MonoBehaviour {
        [Tooltip("Polygon outline in local XZ (x, z).")]
        public Vector2[] Points = new Vector2[0];

        public float HeightOffset;

        [Tooltip("Obstacles push penguins away and refuse placements.")]
        public bool IsObstacle;
    }
}
