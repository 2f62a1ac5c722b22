using UnityEngine;

/// <summary>
/// Builds common polygons
/// </summary>
public static class PolygonFactory
{
	/// <summary>
	/// Regular polygon around c; counter-clockwise (solid), or clockwise (a hole) when inverted
	/// </summary>
	public static Polygon Circle(Vector2 c, float r, int segments, bool inverted = false)
	{
		var vertices = new Vector2[segments];
		for (int i = 0; i < segments; i++)
		{
			var angle = (inverted ? -i : i) * 2f * Mathf.PI / segments;
			vertices[i] = c + r * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		}

		return new Polygon(vertices);
	}

	/// <summary>
	/// The rect's corners; counter-clockwise (solid), or clockwise (a hole) when inverted
	/// </summary>
	public static Polygon Rectangle(Rect r, bool inverted)
	{
		var vertices = new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.xMax, r.yMax), new Vector2(r.xMin, r.yMax) };
		if (inverted)
			System.Array.Reverse(vertices);

		return new Polygon(vertices);
	}
}
