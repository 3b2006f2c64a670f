/*
 * Checks grass and fence dressing in the FieldTest scene. Grass is checked by reading GrassField's
 * private chunk dictionary and BuildChunk method through reflection, and by reading the blade
 * positions in the last frame's draw list as the camera walks. Fence posts are found as the
 * fence's children. Each post's size and position come from the world bounding box of its first
 * child's mesh, compared against sampled ground heights. The fence tests rebuild the fence after
 * changing the prefab or the tilt setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Grass and fence: GrassField's chunks and draws, TerrainFenceBuilder's posts.</summary>
public class FieldDressingTests : GameTest
{
    /// <summary>
    /// Includes Public so the reflection lookups succeed whether the members are private or public.
    /// </summary>
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>
    /// Transforming the origin yields the matrix's translation, which is the blade's world
    /// position.
    /// </summary>
    static Vector3 Position(Matrix4x4 m) => m.MultiplyPoint3x4(Vector3.zero);

    /// <summary>
    /// Only the first count matrices of each draw were drawn, so the rest of each array is skipped.
    /// </summary>
    static IEnumerable<Vector3> Blades() => Graphics.lastFrame.SelectMany(d => d.matrices.Take(d.count)).Select(Position);

    [Fact]
    public void GrassBuildsNearestChunksFirstAndDrawsWhatTheCameraSees()
    {
        Load("FieldTest");
        // Cast to the non-generic IDictionary so the test need not know the dictionary's value
        // type.
        var chunks = (IDictionary)typeof(GrassField).GetField("chunks", Private).GetValue(Field.Grass);
        Assert.Equal(2, chunks.Count);
        Assert.Contains(new Vector2Int(5, 5), chunks.Keys.Cast<Vector2Int>());
        PlayerLoop.Frame();
        Assert.Equal(4, chunks.Count);
        var clump = Graphics.lastFrame[0].mesh;
        // One clump mesh has 15 vertices and 9 triangles, since the triangle index array has three
        // entries per triangle.
        Assert.Equal(15, clump.vertices.Length);
        Assert.Equal(9, clump.triangles.Length / 3);

        Run(2);
        Assert.Equal(121, chunks.Count);
        var camera = Camera.main.transform;
        var data = Field.Terrain.terrainData;
        // No draw is empty, and none exceeds 1023 instances, the per-call cap of Unity's instanced
        // drawing.
        Assert.All(Graphics.lastFrame, d => Assert.InRange(d.count, 1, 1023));
        var blades = Blades().ToArray();
        Assert.All(blades, p =>
        {
            // The blades stay within the 105-unit terrain square. Dividing by 105 gives the
            // normalised 0..1 coordinates that GetSteepness takes.
            Assert.InRange(p.x, 0, 105);
            Assert.InRange(p.z, 0, 105);
            Assert.InRange(data.GetSteepness(p.x / 105, p.z / 105), 0, Field.Grass.maxSlope);
            // This allows 16 units beyond drawDistance, and blades up to 16 units behind the
            // camera plane.
            Assert.InRange(Vector3.Distance(p, camera.position), 0, Field.Grass.drawDistance + 16);
            Assert.True(Vector3.Dot(p - camera.position, camera.forward) > -16);
        });
        Assert.Contains(blades, p => p.z > 100);
        // The point (67, 90) is steeper than maxSlope, so the slope filter above is actually
        // exercised on this terrain.
        Assert.True(data.GetSteepness(67f / 105, 90f / 105) > Field.Grass.maxSlope);

        var drawnX = blades.Average(p => p.x);
        // Holding d for 7 s moves the drawn blades' mean x by over 20. It also leaves 110 chunks,
        // none in column 0, so chunks left behind are dropped.
        Down("d");
        Run(7);
        Assert.True(Blades().Average(p => p.x) > drawnX + 20);
        Assert.Equal(110, chunks.Count);
        Assert.DoesNotContain(chunks.Keys.Cast<Vector2Int>(), id => id.x == 0);
    }

    [Fact]
    public void ARebuiltGrassChunkGetsTheSameBlades()
    {
        Load("FieldTest");
        var build = typeof(GrassField).GetMethod("BuildChunk", Private);
        Matrix4x4[] Build()
        {
            // BuildChunk is called twice on the same id. Equal flattened batches show that a
            // chunk's blades depend only on its id.
            var chunk = build.Invoke(Field.Grass, new object[] { new Vector2Int(6, 8) });
            return ((List<Matrix4x4[]>)chunk.GetType().GetField("batches").GetValue(chunk)).SelectMany(b => b).ToArray();
        }
        var first = Build();
        Assert.NotEmpty(first);
        Assert.Equal(first, Build());
    }

    /// <summary>
    /// Gives the world axis-aligned box of the post's first child mesh by transforming all 8 bound
    /// corners. Bits 1, 2 and 4 of i pick the sign on x, y and z, so i = 5 gives (+x, −y, +z).
    /// </summary>
    static (Vector3 min, Vector3 max) Box(Transform post)
    {
        var rails = post.GetChild(0);
        var bounds = rails.GetComponent<MeshFilter>().sharedMesh.bounds;
        var corners = Enumerable.Range(0, 8).Select(i => rails.localToWorldMatrix.MultiplyPoint3x4(bounds.center + Vector3.Scale(bounds.extents,
            new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)))).ToArray();
        return (new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z)),
            new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z)));
    }

    static Transform[] Posts() => Enumerable.Range(0, Field.Fence.transform.childCount).Select(Field.Fence.transform.GetChild).ToArray();

    /// <summary>
    /// Uses the terrain-local height with no transform offset, unlike WalkTests' Ground.
    /// </summary>
    static float Ground(float x, float z) => Field.Terrain.SampleHeight(new Vector3(x, 0, z));

    [Fact]
    public void FencePostsFitEachEdgeExactlyAndSinkIntoTheGround()
    {
        Load("FieldTest");
        Assert.Contains("Fence size (2.00, 1.00, 0.10), using X as length (2)", Printed());
        var posts = Posts();
        // There are 52 posts per edge on four edges, and the first 52 run along x.
        Assert.Equal(4 * 52, posts.Length);
        for (int i = 0; i < 52; i++)
        {
            var (min, max) = Box(posts[i]);
            // Post i spans 2 units from 0.5 + 2i; for example, i = 3 runs from x 6.5 to 8.5 along
            // z 0.5.
            float x0 = 0.5f + 2 * i, x1 = x0 + 2;
            Assert.Equal(x0, min.x, 3);
            Assert.Equal(x1, max.x, 3);
            Assert.Equal(0.5f, (min.z + max.z) / 2, 3);
            // Each post's bottom sits 0.3 below the lowest ground height at its two ends and its
            // middle.
            Assert.Equal(new[] { Ground(x0, 0.5f), Ground(x1, 0.5f), Ground(x0 + 1, 0.5f) }.Min() - 0.3f, min.y, 3);
        }
        var (lastMin, lastMax) = Box(posts.Last());
        // The last post lies on an edge along z: its centre is at x 0.5 and it is 2 long in z.
        Assert.Equal(0.5f, (lastMin.x + lastMax.x) / 2, 3);
        Assert.Equal(2, lastMax.z - lastMin.z, 3);

        // A prefab scaled along its length gives posts of that real length, end to end.
        Field.Fence.fencePrefab.transform.localScale = new Vector3(2, 1, 1);
        // With length scale 2, the posts are 4 long, so only 26 fit per edge.
        Field.Fence.Build();
        posts = Posts();
        Assert.Equal(4 * 26, posts.Length);
        for (int i = 0; i < 26; i++)
        {
            var (min, max) = Box(posts[i]);
            Assert.Equal(0.5f + 4 * i, min.x, 3);
            Assert.Equal(4.5f + 4 * i, max.x, 3);
        }
    }

    [Fact]
    public void FenceRebuildReplacesPostsSkipsMeshlessRenderersAndTilts()
    {
        Load("FieldTest");
        var prefab = Field.Fence.fencePrefab.transform;
        // The prefab gains a child with a renderer but no filter, and another with a filter that
        // has no mesh. The rebuild must still lay out 4 × 52 posts.
        Scenes.Make("Lamp", new Vector3(0, 5, 0), prefab).AddComponent<MeshRenderer>();
        var empty = Scenes.Make("Empty", new Vector3(9, 0, 0), prefab);
        empty.AddComponent<MeshFilter>();
        empty.AddComponent<MeshRenderer>();
        Field.Fence.tiltWithSlope = true;
        Field.Fence.Build();

        var posts = Posts();
        Assert.Equal(4 * 52, posts.Length);
        for (int i = 0; i < 52; i++)
        {
            float x0 = 0.5f + 2 * i, g0 = Ground(x0, 0.5f), g1 = Ground(x0 + 2, 0.5f);
            var axis = posts[i].rotation * Vector3.right;
            // A tilted post's length axis rises by the ground difference over its 2-unit span. Its
            // x scale stretches to the slope length: a rise of 0.5 gives √4.25 / 2 ≈ 1.031.
            Assert.Equal((g1 - g0) / 2, axis.y / axis.x, 3);
            Assert.Equal(Math.Sqrt(4 + (g1 - g0) * (g1 - g0)) / 2, posts[i].localScale.x, 3);
        }
    }
}
