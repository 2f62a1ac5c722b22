using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Closed polygon: counter-clockwise is solid, clockwise is a hole (its region is the outside)
/// </summary>
public class Polygon
{
	public enum Operation
	{
		Intersection,
		Union
	}

	private Vector2[] _vertices;

	public Polygon(Vector2[] vertices)
	{
		SetVertices(vertices);
	}

	public Vector2[] Vertices
	{
		get { return _vertices; }
	}

	public int Length
	{
		get { return _vertices.Length; }
	}

	public Vector2 this[int i]
	{
		get { return _vertices[i]; }
	}

	/// <summary>
	/// Signed area: positive when counter-clockwise, negative when clockwise
	/// </summary>
	public float Area { get; private set; }

	public Rect BoundingRect { get; private set; }

	/// <summary>
	/// At least 3 vertices, enclosing some area
	/// </summary>
	public bool IsValid
	{
		get { return _vertices.Length >= 3 && Mathf.Abs(Area) > 0; }
	}

	/// <summary>
	/// True if p is enclosed by the polygon's border, whatever its winding
	/// </summary>
	public bool Contains(Vector2 p)
	{
		return Winding(_vertices, p) != 0;
	}

	/// <summary>
	/// Drops, in place, vertices closer than epsilon to the segment joining their neighbours:
	/// near-duplicates and nearly straight vertices
	/// </summary>
	public void CleanFix(float epsilon)
	{
		var vertices = new List<Vector2>(_vertices);

		for (bool removed = true; removed && vertices.Count >= 3; )
		{
			removed = false;
			for (int i = 0; i < vertices.Count && vertices.Count >= 3; )
			{
				var previous = vertices[(i + vertices.Count - 1) % vertices.Count];
				var next = vertices[(i + 1) % vertices.Count];

				if (DistanceToSegment(vertices[i], previous, next) <= epsilon)
				{
					vertices.RemoveAt(i);
					removed = true;
				}
				else
					i++;
			}
		}

		if (vertices.Count != _vertices.Length)
			SetVertices(vertices.ToArray());
	}

	/// <summary>
	/// Weiler-Atherton clipping of subject by clip. Each operand's region lies on the left of its border
	/// (a clockwise operand stands for everything outside it), so an Intersection with a clockwise clip cuts
	/// it out of the subject. Returns counter-clockwise polygons and clockwise holes; a subject left untouched
	/// is returned as is. Throws UnityException when the borders cannot be traced into loops.
	/// </summary>
	public static List<Polygon> Clipping(Polygon subject, Polygon clip, Operation operation, WeilerAtherton.IDebugger debugger)
	{
		return WeilerAtherton.Clipper.Clip(subject, clip, operation, debugger);
	}

	/// <summary>
	/// Winding number of the closed loop of points around p (0 outside)
	/// </summary>
	public static int Winding(Vector2[] points, Vector2 p)
	{
		var winding = 0;
		for (int i = 0, n = points.Length; i < n; i++)
		{
			var a = points[i];
			var b = points[(i + 1) % n];
			var side = ((double) b.x - a.x) * ((double) p.y - a.y) - ((double) p.x - a.x) * ((double) b.y - a.y);

			if (a.y <= p.y)
			{
				if (b.y > p.y && side > 0)
					winding++;
			}
			else if (b.y <= p.y && side < 0)
				winding--;
		}

		return winding;
	}

	private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
	{
		var ab = b - a;
		var t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0;
		return (a + t * ab - p).magnitude;
	}

	private void SetVertices(Vector2[] vertices)
	{
		_vertices = vertices;

		double area = 0;
		var min = vertices.Length > 0 ? vertices[0] : Vector2.zero;
		var max = min;
		for (int i = 0; i < vertices.Length; i++)
		{
			var a = vertices[i];
			var b = vertices[(i + 1) % vertices.Length];
			area += (double) a.x * b.y - (double) b.x * a.y;
			min = Vector2.Min(min, a);
			max = Vector2.Max(max, a);
		}

		Area = (float) (area / 2);
		BoundingRect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
	}
}
