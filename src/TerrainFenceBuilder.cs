using UnityEngine;

/// <summary>
/// Attach to an empty GameObject (keep it at world origin). Set the terrain
/// and the fence prefab, then right-click the component
/// name in the Inspector and choose "Build Fence" to place posts along
/// the terrain border. Done immediately in edit mode — run it once
/// before saving the scene. The placed posts are children of this object,
/// so deleting this object (and its children) removes them all.
/// </summary>
public class TerrainFenceBuilder : MonoBehaviour
{
    public Terrain terrain;
    public GameObject fencePrefab;

    public float inset = 0.5f;

    public float sink = 0.3f;

    public float extraYaw;

    public bool tiltWithSlope;

    Vector3 localCenter;
    float length;         // post's longest dimension while upright
    bool lengthIsX;       // which axis that is, in the post's own space
    float bottomY;        // lowest point of the (scaled) box while upright

    [ContextMenu("Build Fence")]
    public void Build()
    {
        // Clearing first makes a rebuild replace the old posts instead of adding to them.
        Clear();
        MeasurePrefab();

        var pos = terrain.transform.position;
        var size = terrain.terrainData.size;

        // The corners use Y 0 because every post's height comes from sampling the terrain, not
        // from these points.
        var a = new Vector3(pos.x + inset, 0, pos.z + inset);
        var b = new Vector3(pos.x + size.x - inset, 0, pos.z + inset);
        var c = new Vector3(pos.x + size.x - inset, 0, pos.z + size.z - inset);
        var d = new Vector3(pos.x + inset, 0, pos.z + size.z - inset);

        BuildEdge(a, b);
        BuildEdge(b, c);
        BuildEdge(c, d);
        BuildEdge(d, a);
    }

    void MeasurePrefab()
    {
        bool first = true;
        var combined = new Bounds();
        // If no child has a renderer with a mesh, combined stays zero-sized, length becomes 0 and
        // BuildEdge divides by it.
        foreach (var r in fencePrefab.GetComponentsInChildren<Renderer>())
        {
            var mf = r.GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) continue;
            // Transform the child's own bounds in the prefab root's
            // space, so the true offset of each unit within it is
            // included. 
            var toRoot = fencePrefab.transform.worldToLocalMatrix
                   * r.transform.localToWorldMatrix;
            Bounds lb = mf.sharedMesh.bounds;
            // Bits 0, 1 and 2 of i pick the minus or plus extent on X, Y and Z, so the eight
            // values of i cover every corner of the box.
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = lb.center + Vector3.Scale(lb.extents,
                    new Vector3((i & 1) == 0 ? -1 : 1,
                                (i & 2) == 0 ? -1 : 1,
                                (i & 4) == 0 ? -1 : 1));
                Vector3 p = toRoot.MultiplyPoint3x4(corner);
                // Starting from the first real corner, not from a default Bounds, keeps the world
                // origin out of the combined box.
                if (first) { combined = new Bounds(p, Vector3.zero); first = false; }
                else combined.Encapsulate(p);
            }
        }

        localCenter = combined.center;
        bottomY = combined.min.y;
        // Ties go to X. Only X and Z are compared because Y is taken as the upright axis. The
        // root's own scale is part of the post's real length, as BuildEdge multiplies onto it.
        var scaledSize = Vector3.Scale(combined.size, fencePrefab.transform.localScale);
        lengthIsX = scaledSize.x >= scaledSize.z;
        length = lengthIsX ? scaledSize.x : scaledSize.z;

        Debug.Log($"Fence size {combined.size}, using {(lengthIsX ? "X" : "Z")} as length ({length})");
    }

    float GroundY(Vector3 p)
    {
        // SampleHeight is measured from the terrain's own origin, so the terrain's world Y is
        // added back.
        return terrain.SampleHeight(p) + terrain.transform.position.y;
    }

    void BuildEdge(Vector3 from, Vector3 to)
    {
        // Space posts by the length they actually measured, so the
        // fence is continuous regardless of how the prefab was built
        // or scaled, and ignore the box's thickness entirely.
        float span = Vector3.Distance(from, to);
        // Example: a 100-unit edge with posts 3 units long gives 34 segments of about 2.94 units
        // each, so posts are stretched or squeezed a little to fit exactly. Mathf.Max keeps at
        // least one post on a very short edge.
        int segments = Mathf.Max(1, Mathf.CeilToInt(span / length));
        var hop = (to - from) / segments;
        float hopLength = hop.magnitude;

        for (int i = 0; i < segments; i++)
        {
            var p0 = from + hop * i;
            var p1 = p0 + hop;

            float groundY0 = GroundY(p0);
            float groundY1 = GroundY(p1);
            float groundYMid = GroundY((p0 + p1) * 0.5f);

            Vector3 direction = (p1 - p0).normalized;
            float scaleLength = hopLength / length;
            float baseY;

            if (tiltWithSlope)
            {
                // Tilt with the terrain: bridge the real height between
                // the two ends and tilt the post to its slope.
                direction = new Vector3(p1.x - p0.x, groundY1 - groundY0, p1.z - p0.z);
                // The 3D length is longer than the flat hop, so a sloped post is stretched enough
                // to reach both ends.
                scaleLength = direction.magnitude / length;
                baseY = (groundY0 + groundY1) * 0.5f;
            }
            else
            {
                // Stay flat: keep the Y scale untouched and pin to the
                // lowest ground under the segment.
                baseY = Mathf.Min(groundY0, groundY1, groundYMid);
            }

            var rot = Quaternion.LookRotation(direction.normalized, Vector3.up);
            // Yaw that lines a post's long axis up with the travel; the
            // prefab's own upright axis is fixed as Y.
            if (lengthIsX) rot *= Quaternion.Euler(0, -90, 0);
            rot *= Quaternion.Euler(0, extraYaw, 0);
            var scale = fencePrefab.transform.localScale;
            // Only the long axis is scaled, so the thickness and height of the post stay as in the
            // prefab.
            if (lengthIsX) scale.x *= scaleLength;
            else scale.z *= scaleLength;

            // Bottom merges with the terrain surface.
            var center = (p0 + p1) * 0.5f;

            // Account for the prefab's own pivot being off-center, so `center` (already
            // in world space) is where the box actually sits.
            var goPosition = center - rot * Vector3.Scale(localCenter, scale);
            // Sets Y so the scaled bottom of the box sits sink units below the ground height
            // chosen above.
            goPosition.y = baseY - sink - bottomY * scale.y;

            var go = Instantiate(fencePrefab, goPosition, rot, transform);

            // Instantiate takes no scale, so set the final scale directly.
            go.transform.localScale = scale;
        }
    }

    void Clear()
    {
        // Going backwards keeps the remaining indices valid while children are destroyed.
        for (int i = transform.childCount - 1; i >= 0; i--)
            DestroyImmediate(transform.GetChild(i).gameObject);
    }
}
