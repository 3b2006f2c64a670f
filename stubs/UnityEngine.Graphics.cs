// Stand-in for UnityEngine's meshes and graphics: Mesh, MeshFilter, Renderer, MeshRenderer,
// Material, Texture2D, Camera, GeometryUtility's frustum tests and Graphics.DrawMeshInstanced.
// Not Unity's code: nothing is drawn; the renderer counts what each frame draws.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public Vector2[] uv { get; private set; } = new Vector2[0];
        public int[] triangles { get; private set; } = new int[0];
        public Bounds bounds { get; private set; }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();

        public void RecalculateBounds()
        {
            var b = new Bounds(vertices.FirstOrDefault(), Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component { }
    public class MeshRenderer : Renderer { }

    /// <summary>A named placeholder.</summary>
    public class Material : Object { }

    /// <summary>A named placeholder.</summary>
    public class Texture2D : Object { }

    public class MaterialPropertyBlock { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, aspect = 16f / 9f, nearClipPlane = 0.3f, farClipPlane = 1000f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => PlayerLoop.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near and far, their normals pointing into the frustum.</summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            var t = camera.transform;
            Vector3 p = t.position, f = t.forward, u = t.up, r = t.right;
            var tanV = (float)Math.Tan(camera.fieldOfView * Math.PI / 360.0);
            var tanH = tanV * camera.aspect;
            planes[0] = new Plane(Vector3.Cross(u, f - r * tanH), p);
            planes[1] = new Plane(Vector3.Cross(f + r * tanH, u), p);
            planes[2] = new Plane(Vector3.Cross(f - u * tanV, r), p);
            planes[3] = new Plane(Vector3.Cross(r, f + u * tanV), p);
            planes[4] = new Plane(f, p + f * camera.nearClipPlane);
            planes[5] = new Plane(-f, p + f * camera.farClipPlane);
        }

        /// <summary>False only when the box lies wholly behind one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var plane in planes)
            {
                var n = plane.normal;
                var corner = bounds.center + Vector3.Scale(bounds.extents, new Vector3(Mathf.Sign(n.x), Mathf.Sign(n.y), Mathf.Sign(n.z)));
                if (plane.GetDistanceToPoint(corner) < 0) return false;
            }
            return true;
        }
    }

    public static class Graphics
    {
        static List<(Mesh mesh, Matrix4x4[] matrices, int count)> s_Frame = new List<(Mesh, Matrix4x4[], int)>();

        /// <summary>Host: each instanced draw call of the last whole frame.</summary>
        public static IReadOnlyList<(Mesh mesh, Matrix4x4[] matrices, int count)> lastFrame { get; private set; } = s_Frame;

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count,
            MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows) => s_Frame.Add((mesh, matrices, count));

        internal static void EndFrame()
        {
            lastFrame = s_Frame;
            s_Frame = new List<(Mesh, Matrix4x4[], int)>();
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
