/*
 * Streams instanced grass over a Unity terrain in square chunks around the main camera. Start
 * builds one shared clump mesh. Each Update drops chunks far outside a ring around the camera's
 * cell, builds up to maxChunksPerFrame missing chunks nearest first, then draws each non-empty
 * chunk within drawDistance and the view frustum with instanced calls. Chunks store precomputed
 * transform batches, so placement is computed only when a chunk is first built or rebuilt after
 * removal. Update does nothing until cam, terrain and material are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GrassField : MonoBehaviour
{
    [Header("Placement")]
    public float density = 15f;
    /// <summary>
    /// World-space side length of a chunk, and also the grid step used for chunk keys.
    /// </summary>
    public float chunkSize = 10f;
    public float drawDistance = 50f;
    public Vector2 heightRange = new Vector2(0.4f, 0.9f);
    public float maxSlope = 40f;
    public bool alignToSlope = true;

    [Header("Clump mesh")]
    public int bladesPerClump = 3;
    public float bladeWidth = 0.08f;

    [Header("Streaming")]
    public int maxChunksPerFrame = 2;

    public Material material;
    public Terrain terrain;

    private Mesh mesh;
    private Camera cam;
    /// <summary>
    /// Keys are cell indices from the terrain origin; with chunkSize 10, cell (1,2) starts 10 units
    /// along x and 20 along z.
    /// </summary>
    private Dictionary<Vector2Int, Chunk> chunks = new Dictionary<Vector2Int, Chunk>();
    /// <summary>
    /// Collected first because the dictionary cannot be modified while its keys are being
    /// enumerated; both lists are reused every frame.
    /// </summary>
    private List<Vector2Int> toRemove = new List<Vector2Int>();
    private List<Vector2Int> toBuild = new List<Vector2Int>();
    private Plane[] planes = new Plane[6];

    class Chunk
    {
        public Bounds bounds;
        /// <summary>
        /// Each array holds at most 1023 matrices, the per-call limit of DrawMeshInstanced.
        /// </summary>
        public List<Matrix4x4[]> batches = new List<Matrix4x4[]>();
    }

    void Start()
    {
        cam = Camera.main;
        mesh = BuildClump();
    }

    // A clump of overlapping blades, each a quad folded into a tapered blade.
    // Local space: origin at blade base center, Y is up, total height 1 (scaled per instance).
    Mesh BuildClump()
    {
        var v = new List<Vector3>();
        var u = new List<Vector2>();
        var t = new List<int>();
        // A fixed seed makes the clump shape identical on every run.
        var rng = new System.Random(1234);
        float Rand(float a, float b) { return a + (float)rng.NextDouble() * (b - a); }

        for (int b = 0; b < bladesPerClump; b++)
        {
            // Spreads blades over half a turn, where a flat blade at 180 degrees lies in the same
            // plane as at 0; 3 blades sit near 0, 60 and 120 degrees, plus up to 15 degrees of
            // jitter.
            Quaternion rot = Quaternion.Euler(0, b * 180f / bladesPerClump + Rand(-15f, 15f), 0);
            Vector3 offset = new Vector3(Rand(-0.15f, 0.15f), 0, Rand(-0.15f, 0.15f));
            float h = Rand(0.8f, 1f);
            float w = bladeWidth;
            int i = v.Count;
            v.Add(rot * new Vector3(-w, 0, 0) + offset);            // 0 bottom-left
            v.Add(rot * new Vector3(w, 0, 0) + offset);             // 1 bottom-right
            v.Add(rot * new Vector3(-w * 0.6f, h * 0.5f, 0) + offset); // 2 mid-left
            v.Add(rot * new Vector3(w * 0.6f, h * 0.5f, 0) + offset);  // 3 mid-right
            v.Add(rot * new Vector3(0, h, 0) + offset);             // 4 tip
            u.Add(new Vector2(0, 0)); u.Add(new Vector2(1, 0));
            u.Add(new Vector2(0, 0.5f)); u.Add(new Vector2(1, 0.5f)); u.Add(new Vector2(0.5f, 1));
            // Two triangles form the lower quad and one forms the tapered tip.
            t.AddRange(new int[] {
                i, i+2, i+1, i+1, i+2, i+3,
                i+2, i+4, i+3 });
        }

        var m = new Mesh();
        m.SetVertices(v);
        m.SetUVs(0, u);
        m.SetTriangles(t, 0);
        m.RecalculateBounds();
        return m;
    }

    Chunk BuildChunk(Vector2Int id)
    {
        var data = terrain.terrainData;
        var pos = terrain.transform.position;
        var size = data.size;

        // The seed comes only from the cell indices, so a chunk rebuilt after removal gets the
        // same placement.
        var rng = new System.Random(id.x * 73856093 ^ id.y * 19349663);
        float Rand() { return (float)rng.NextDouble(); }

        float startX = pos.x + id.x * chunkSize;
        float startZ = pos.z + id.y * chunkSize;
        // Candidate count, e.g. 10 × 10 × 15 = 1500; rejected points make the final count lower.
        int count = Mathf.RoundToInt(chunkSize * chunkSize * density);
        var matrices = new List<Matrix4x4>(count);
        float minY = float.MaxValue, maxY = float.MinValue;

        for (int i = 0; i < count; i++)
        {
            float x = startX + Rand() * chunkSize;
            float z = startZ + Rand() * chunkSize;
            float yaw = Rand() * 360f;
            float s = Mathf.Lerp(heightRange.x, heightRange.y, Rand());

            // The terrain sampling calls take coordinates normalized to 0..1, and points beyond
            // the terrain edge in border chunks are skipped.
            float nx = (x - pos.x) / size.x;
            float nz = (z - pos.z) / size.z;
            if (nx < 0 || nx > 1 || nz < 0 || nz > 1) continue;
            if (data.GetSteepness(nx, nz) > maxSlope) continue;

            float y = data.GetInterpolatedHeight(nx, nz) + pos.y;
            minY = Mathf.Min(minY, y);
            maxY = Mathf.Max(maxY, y);

            Quaternion rot = Quaternion.Euler(0, yaw, 0);
            if (alignToSlope)
            {
                Vector3 n = data.GetInterpolatedNormal(nx, nz);
                // Tilts the blade only halfway from vertical toward the surface normal.
                Vector3 up = Vector3.Slerp(Vector3.up, n, 0.5f);
                rot = Quaternion.FromToRotation(Vector3.up, up) * rot;
            }
            // Only Y is scaled, so height varies per instance while the blade width stays fixed.
            matrices.Add(Matrix4x4.TRS(new Vector3(x, y, z), rot, new Vector3(1f, s, 1f)));
        }

        var chunk = new Chunk();
        if (matrices.Count == 0)
        {
            // An empty chunk is still stored so it is not rebuilt every frame; Update skips it
            // because it has no batches.
            chunk.bounds = new Bounds(new Vector3(startX, 0, startZ), Vector3.zero);
            return chunk;
        }
        // Chunk bounds padded by the tallest blade and widest spread
        chunk.bounds = new Bounds(
            new Vector3(startX + chunkSize * 0.5f, (minY + maxY) * 0.5f + 0.75f, startZ + chunkSize * 0.5f),
            new Vector3(chunkSize + 1f, maxY - minY + 2.5f, chunkSize + 1f));

        // Split into batches of ≤1023
        for (int i = 0; i < matrices.Count; i += 1023)
        {
            int n = Mathf.Min(1023, matrices.Count - i);
            chunk.batches.Add(matrices.GetRange(i, n).ToArray());
        }
        return chunk;
    }

    void Update()
    {
        if (cam == null || terrain == null || material == null) return;

        var tpos = terrain.transform.position;
        var camPos = cam.transform.position;
        // Floor maps a camera just outside the terrain's low edge to cell -1 rather than 0.
        int cx = Mathf.FloorToInt((camPos.x - tpos.x) / chunkSize);
        int cz = Mathf.FloorToInt((camPos.z - tpos.z) / chunkSize);
        // One cell beyond the draw distance; drawDistance 50 and chunkSize 10 give ring 6.
        int ring = Mathf.CeilToInt(drawDistance / chunkSize) + 1;
        // Last valid cell index; a 105-unit terrain gives ceil(10.5) - 1 = 10.
        int maxX = Mathf.CeilToInt(terrain.terrainData.size.x / chunkSize) - 1;
        int maxZ = Mathf.CeilToInt(terrain.terrainData.size.z / chunkSize) - 1;

        // Drop far chunks
        toRemove.Clear();
        foreach (var k in chunks.Keys)
            if (Mathf.Abs(k.x - cx) > ring + 1 || Mathf.Abs(k.y - cz) > ring + 1) toRemove.Add(k);
        foreach (var k in toRemove) chunks.Remove(k);

        // Build missing chunks in the ring (nearest first), capped per frame
        toBuild.Clear();
        for (int x = Mathf.Max(0, cx - ring); x <= Mathf.Min(maxX, cx + ring); x++)
            for (int z = Mathf.Max(0, cz - ring); z <= Mathf.Min(maxZ, cz + ring); z++)
            {
                var id = new Vector2Int(x, z);
                if (!chunks.ContainsKey(id)) toBuild.Add(id);
            }
        // Orders by Manhattan distance in cells from the camera's cell.
        toBuild.Sort((a, b) =>
            (Mathf.Abs(a.x - cx) + Mathf.Abs(a.y - cz)).CompareTo(Mathf.Abs(b.x - cx) + Mathf.Abs(b.y - cz)));
        // Remaining chunks are built in later frames.
        for (int i = 0; i < toBuild.Count && i < maxChunksPerFrame; i++)
            chunks[toBuild[i]] = BuildChunk(toBuild[i]);

        // Draw
        GeometryUtility.CalculateFrustumPlanes(cam, planes);
        float maxDist2 = drawDistance * drawDistance;
        foreach (var chunk in chunks.Values)
        {
            if (chunk.batches.Count == 0) continue;
            // SqrDistance is 0 when the camera is inside the bounds.
            if (chunk.bounds.SqrDistance(camPos) > maxDist2) continue;
            if (!GeometryUtility.TestPlanesAABB(planes, chunk.bounds)) continue;
            foreach (var batch in chunk.batches)
                Graphics.DrawMeshInstanced(mesh, 0, material, batch, batch.Length, null, UnityEngine.Rendering.ShadowCastingMode.Off, false);
        }
    }
}
