using UnityEngine;

/// <summary>
/// Gizmo drawing of polygons and grids
/// </summary>
public static class GizmosExt
{
    private const float VertexRadius = .05f;

    /// <summary>Colour of the edges and grid lines</summary>
    public static Color PrimaryColor { get; set; }

    /// <summary>Colour of the vertices</summary>
    public static Color SecondaryColor { get; set; }

    public static void DrawPolygon(Polygon polygon)
    {
        if (polygon == null)
            return;

        var length = polygon.Length;
        for (int i = 0; i < length; i++)
        {
            Gizmos.color = PrimaryColor;
            Gizmos.DrawLine(polygon[i], polygon[(i + 1) % length]);

            Gizmos.color = SecondaryColor;
            Gizmos.DrawWireSphere(polygon[i], VertexRadius);
        }
    }

    /// <summary>Draws the cell borders of a grid whose cells are <paramref name="edgeLength"/> wide.</summary>
    public static void DrawGrid(IntRect rect, float edgeLength)
    {
        Gizmos.color = PrimaryColor;

        for (int x = rect.X; x <= rect.MaxX; x++)
            Gizmos.DrawLine(new Vector2(x, rect.Y) * edgeLength, new Vector2(x, rect.MaxY) * edgeLength);

        for (int y = rect.Y; y <= rect.MaxY; y++)
            Gizmos.DrawLine(new Vector2(rect.X, y) * edgeLength, new Vector2(rect.MaxX, y) * edgeLength);
    }
}
