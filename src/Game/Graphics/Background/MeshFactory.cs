using UnityEngine;

public static class MeshFactory
{
    /// <summary>A quad through four corners, counter-clockwise, facing along the normal.</summary>
    public static Mesh Plane(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
    {
        var mesh = new Mesh
        {
            vertices = new[] { a, b, c, d },
            uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
            normals = new[] { normal, normal, normal, normal },
            triangles = new[] { 0, 2, 1, 0, 3, 2 },
        };
        mesh.RecalculateBounds();
        return mesh;
    }
}
