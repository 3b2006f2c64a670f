// Stand-in for UnityEngine's physics and terrain: Collider, SphereCollider (as a trigger),
// CharacterController, Physics.Raycast and CheckSphere against terrains, Terrain and
// TerrainData with a heightmap. Not Unity's code: written from what the game's scripts call.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    /// <summary>Its capsule's bottom is center.y - height / 2 above the pivot.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float height = 2f;
        public float radius = 0.5f;

        /// <summary>Moves by motion, then lifts the capsule out of any terrain it sank into.</summary>
        public void Move(Vector3 motion)
        {
            var p = transform.position + motion;
            var bottom = center.y - height * 0.5f;
            if (Physics.Ground(Physics.Terrains(~0), p, out var ground, out _) && p.y + bottom < ground) p.y = ground - bottom;
            transform.position = p;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) => Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) =>
            Cast(position, radius, Vector3.down, out _, 0f, layerMask);

        internal static Terrain[] Terrains(int mask) => PlayerLoop.Live<Terrain>().Where(t => (mask & (1 << t.gameObject.layer)) != 0).ToArray();

        /// <summary>The height and normal of the first of the terrains under p.</summary>
        internal static bool Ground(Terrain[] terrains, Vector3 p, out float height, out Vector3 normal)
        {
            foreach (var t in terrains)
            {
                Vector3 local = p - t.transform.position, size = t.terrainData.size;
                float x = local.x / size.x, z = local.z / size.z;
                if (x < 0 || x > 1 || z < 0 || z > 1) continue;
                height = t.terrainData.GetInterpolatedHeight(x, z) + t.transform.position.y;
                normal = t.terrainData.GetInterpolatedNormal(x, z);
                return true;
            }
            height = 0;
            normal = Vector3.up;
            return false;
        }

        /// <summary>Moves a sphere along the ray until it touches the ground, then narrows the touch down.</summary>
        static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int mask)
        {
            direction = direction.normalized;
            var terrains = Terrains(mask);
            bool Touches(float t, out Vector3 n, out float h)
            {
                var p = origin + direction * t;
                return Ground(terrains, p, out h, out n) && (p.y - h) * n.y <= radius;
            }
            const float step = 0.05f;
            for (float t = 0, previous = 0; ; previous = t, t = Math.Min(t + step, maxDistance))
            {
                if (Touches(t, out var normal, out var height))
                {
                    for (int i = 0; i < 20 && t > previous; i++)
                    {
                        var mid = (previous + t) * 0.5f;
                        if (Touches(mid, out normal, out height)) t = mid; else previous = mid;
                    }
                    var p = origin + direction * t;
                    hit = new RaycastHit { point = radius > 0 ? p - normal * radius : new Vector3(p.x, height, p.z), normal = normal, distance = t };
                    return true;
                }
                if (t >= maxDistance) break;
            }
            hit = default;
            return false;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;

        /// <summary>The height under a world position, measured from the terrain's own origin.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 local = worldPosition - transform.position, size = terrainData.size;
            return terrainData.GetInterpolatedHeight(Mathf.Clamp01(local.x / size.x), Mathf.Clamp01(local.z / size.z));
        }
    }

    /// <summary>A square heightmap of values 0..1, scaled by size.y and stretched over size.x by size.z.</summary>
    public class TerrainData : Object
    {
        float[,] _heights = new float[2, 2];
        public Vector3 size { get; set; } = Vector3.one;

        public int heightmapResolution
        {
            get => _heights.GetLength(0);
            set => _heights = new float[value, value];
        }

        /// <summary>heights[z, x], as Unity orders them.</summary>
        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int z = 0; z < heights.GetLength(0); z++)
            for (int x = 0; x < heights.GetLength(1); x++)
                _heights[yBase + z, xBase + x] = heights[z, x];
        }

        /// <summary>Bilinear between the four samples around the point, in 0..1 coordinates.</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            int last = heightmapResolution - 1;
            float fx = Mathf.Clamp01(x) * last, fz = Mathf.Clamp01(y) * last;
            int ix = Math.Min((int)fx, last - 1), iz = Math.Min((int)fz, last - 1);
            float tx = fx - ix, tz = fz - iz;
            var near = _heights[iz, ix] + (_heights[iz, ix + 1] - _heights[iz, ix]) * tx;
            var far = _heights[iz + 1, ix] + (_heights[iz + 1, ix + 1] - _heights[iz + 1, ix]) * tx;
            return (near + (far - near) * tz) * size.y;
        }

        /// <summary>From the height's slope across one heightmap cell each way.</summary>
        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            float e = 1f / (heightmapResolution - 1);
            float x0 = Mathf.Clamp01(x - e), x1 = Mathf.Clamp01(x + e), z0 = Mathf.Clamp01(y - e), z1 = Mathf.Clamp01(y + e);
            var dx = (GetInterpolatedHeight(x1, y) - GetInterpolatedHeight(x0, y)) / ((x1 - x0) * size.x);
            var dz = (GetInterpolatedHeight(x, z1) - GetInterpolatedHeight(x, z0)) / ((z1 - z0) * size.z);
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        /// <summary>The slope in degrees.</summary>
        public float GetSteepness(float x, float y) => Vector3.Angle(Vector3.up, GetInterpolatedNormal(x, y));
    }
}
