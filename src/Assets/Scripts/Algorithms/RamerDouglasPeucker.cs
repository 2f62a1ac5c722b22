/*
 * Simplifies a polyline with Ramer–Douglas–Peucker. Reduction keeps the first and last points.
 * Recursive adds the point farthest from the current chord whenever its distance exceeds
 * tolerance, then repeats on both halves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public static class RamerDouglasPeucker
{
	public static Vector2[] Reduction(Vector2[] vertices, float tolerance)
	{
		if (vertices.Length <= 3)
		{
			return null;
		}

		int lastPointIndex = vertices.Length - 1;
		var pointsToInclude = new List<int> {0, lastPointIndex};
		Recursive(vertices, 0, lastPointIndex, tolerance, pointsToInclude);
		
		// Null means the input had three or fewer points, or that every point was kept.
		return vertices.Length == pointsToInclude.Count ? null : pointsToInclude.OrderBy(i => i).Select(i => vertices[i]).ToArray();
	}

	private static void Recursive(
		Vector2[] vertices,
		int first,
		int last,
		float tolerance,
		List<int> points
	)
	{
		float maxDistance = 0;
		int indexFarthest = -1;

		for (int n = first; n < last; n++)
		{
			float distance = PerpendicularDistance
				(vertices[first], vertices[last], vertices[n]);
			if (distance > maxDistance)
			{
				maxDistance = distance;
				indexFarthest = n;
			}
		}

		if (maxDistance > tolerance)
		{
			points.Add(indexFarthest);
			Recursive(vertices, first, indexFarthest, tolerance, points);
			Recursive(vertices, indexFarthest, last, tolerance, points);
		}
	}

	private static float PerpendicularDistance
	(
		Vector2 p1,
		Vector2 p2,
		Vector2 p3
	)
	{
		var v1 = p3 - p1;
		var v2 = p2 - p1;
		// The magnitude of the cross product divided by the chord length gives the distance of p3
		// from the line through p1 and p2.
		return Mathf.Abs(Vector2Ext.Cross(v1, v2)) / v2.magnitude;
	}
}
