using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PolygonListExt
{
	/// <summary>
	/// True if two polygons of the list have the same vertices
	/// </summary>
	public static bool HasDuplicates(this List<Polygon> polygons)
	{
		for (int i = 0; i < polygons.Count; i++)
			for (int j = i + 1; j < polygons.Count; j++)
				if (polygons[i].Vertices.SequenceEqual(polygons[j].Vertices))
					return true;

		return false;
	}

	/// <summary>
	/// Union of the polygons' bounding rects (empty for no polygons)
	/// </summary>
	public static Rect GetBounds(this List<Polygon> polygons)
	{
		if (polygons.Count == 0)
			return new Rect();

		var rects = polygons.Select(p => p.BoundingRect).ToList();
		return Rect.MinMaxRect(rects.Min(r => r.xMin), rects.Min(r => r.yMin), rects.Max(r => r.xMax), rects.Max(r => r.yMax));
	}
}
