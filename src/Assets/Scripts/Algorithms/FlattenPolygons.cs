using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Merges clockwise holes into their enclosing counter-clockwise polygon by cutting a bridge from
/// each hole, leaving single outlines.
/// </summary>
public static class FlattenPolygons
{
	private class Subject
	{
		public Polygon Polygon;
		public List<Clip> Clips = new List<Clip>();
		
		public Subject(Polygon polygon)
		{
			this.Polygon = polygon;
		}
		
		public bool Contains(Clip clip)
		{
			// Cheap rect test first. Only the first clip vertex is then tested, so a clip is
			// assumed to lie wholly inside or wholly outside.
			return this.Polygon.BoundingRect.Contains(clip.Polygon.BoundingRect) && this.Polygon.Contains(clip.Polygon.Vertices[0]);
		}
	}
	
	private class Clip
	{
		public Polygon Polygon;
		public Subject Parent;
		
		public Clip(Polygon polygon)
		{
			this.Polygon = polygon;
		}
	}

	/// <summary>
	/// Invalid polygons are dropped. Clips with no containing subject are dropped too.
	/// </summary>
	public static List<Polygon> Flatten(List<Polygon> polygons)
	{
		var subjects = GetSubjects(polygons);

		foreach (var subject in subjects)
		{
			FlattenSubject(subject);
		}
		
		return subjects.Select(s => s.Polygon).ToList();
	}

	private static List<Subject> GetSubjects(List<Polygon> polygons)
	{
		List<Subject> subjects = new List<Subject>();
		List<Clip> clips = new List<Clip>();
		
		foreach (var p in polygons)
		{	
			if (!p.IsValid)
			{
				continue;
			}

			// A zero or negative area makes a clip.
			if (p.Area > 0.0f)
			{
				// Counter-clockwise polygon is a subject and contains any clips that came before it in the list.
				var subject = new Subject(p);
				subjects.Add(subject);
				foreach (var clip in clips)
				{
					// Doesn't find multiple parents in cases where there are enclosed holes.
					if (subject.Contains(clip))
					{
						// The smallest containing subject wins, so a hole inside an island nested
						// in another hole goes to the island.
						if (clip.Parent == null || clip.Parent.Polygon.Area > subject.Polygon.Area)
						{
							clip.Parent = subject;
						}
					}
				}
			}
			else
			{
				// Clockwise polygon is a clip. Find a subject to join up with or hold onto until we find one.
				var clip = new Clip(p);
				clips.Add(clip);
				foreach (var subject in subjects)
				{
					if (subject.Contains(clip))
					{
						if (clip.Parent == null || clip.Parent.Polygon.Area > subject.Polygon.Area)
						{
							clip.Parent = subject;
						}
					}
				}
			}
		}

		foreach (var clip in clips)
		{
			if (clip.Parent != null)
			{
				clip.Parent.Clips.Add(clip);
			}
		}
		
		if (Debug.isDebugBuild)
		{
			if (subjects.Select(s => s.Polygon).ToList().HasDuplicates())
			{
				Debug.LogWarning("Duplicate subjects detected");
			}
			
			if (clips.Select(c => c.Polygon).ToList().HasDuplicates())
			{
				Debug.LogWarning("Duplicate clips detected");
			}
		}
		
		return subjects;
	}

	private static void FlattenSubject(Subject subject)
	{
		// Every pass removes one clip, so the loop ends.
		while (subject.Clips.Count > 0)
		{
			var current = subject.Clips.First();

			int exiting = GetExitingPoint(current.Polygon);
			Vector2 entering;
			int edge1;
			int edge2;
			// Casts a ray rightward from the clip's rightmost vertex and takes the nearest hit
			// among the subject outline and the other clips.
			int crossedClip = GetCrossedClip(current, subject.Clips, subject.Polygon, exiting, out entering, out edge1, out edge2);
			if (crossedClip < 0)
			{
				// Merge with subject instead, where GetCrossedClip found the ray entering it.
				if (edge1 != -1)
				{
					subject.Polygon = Join(current.Polygon, subject.Polygon, exiting, entering, edge1, edge2);
				}

				// The clip is removed even when the ray hit nothing, and then it is lost.
				subject.Clips.RemoveAt(0);
				continue;
			}

			// Join with the crossed clip instead.
			current.Polygon = Join(current.Polygon, subject.Clips[crossedClip].Polygon, exiting, entering, edge1, edge2);
			// The absorbed clip goes, and the merged current stays first, to be retried from its
			// new rightmost vertex.
			subject.Clips.RemoveAt(crossedClip);
		}
	}
	
	/// <summary>
	/// Rightmost vertex. On equal x the lowest index is kept.
	/// </summary>
	private static int GetExitingPoint(Polygon polygon)
	{
		int exiting = 0;
		
		for (int i = 0; i < polygon.Vertices.Length; i++)
		{
			if (polygon.Vertices[exiting].x < polygon.Vertices[i].x)
			{
				exiting = i;
			}
		}

		return exiting;
	}
	
	/// <summary>
	/// Edges run from Vertices[j - 1] to Vertices[j], with j = 0 pairing with the last vertex.
	/// Returns false, with both edges -1, when no edge is hit at or right of the start.
	/// </summary>
	private static bool GetEnteringPoint(Vector2 exiting, Polygon polygon, out Vector2 entering, out int edge1, out int edge2)
	{
		entering = new Vector2();
		edge1 = -1;
		edge2 = -1;
		float min = float.MaxValue;
		var leftPoint = exiting + new Vector2(1.0f, 0.0f);
		// make a rightward ray starting at the exiting point and find the nearest edge Vi->Vj it crosses (where i = j - 1, wrapping around at 0)
		for (int j = 0; j < polygon.Vertices.Length; j++)
		{
			int i = j - 1;
			if (i < 0)
			{
				i = polygon.Vertices.Length - 1;
			}
			
			if (
				exiting.y >= Mathf.Min(polygon.Vertices[i].y, polygon.Vertices[j].y) &&
				exiting.y <= Mathf.Max(polygon.Vertices[i].y, polygon.Vertices[j].y) &&
				exiting.x <= Mathf.Max(polygon.Vertices[i].x, polygon.Vertices[j].x))
			{
				Vector2 p;
				if (Vector2Ext.IntersectLines(polygon.Vertices[i], polygon.Vertices[j], exiting, leftPoint, out p))
				{
					float distance = p.x - exiting.x;
					if (distance >= 0.0f && distance < min)
					{
						min = distance;
						entering = p;
						edge1 = i;
						edge2 = j;
					}
				}
			}
		}
		
		return edge1 != -1;
	}

	private static int GetCrossedClip(Clip current, List<Clip> clips, Polygon outer, int exiting, out Vector2 entering, out int edge1, out int edge2)
	{
		int found = -1;
		entering = new Vector2();
		edge1 = -1;
		edge2 = -1;
		float min = float.MaxValue;
		
		var exitPoint = current.Polygon.Vertices[exiting];
		// A clip is crossed only if the ray meets it before the outer polygon's edge.
		if (GetEnteringPoint(exitPoint, outer, out entering, out edge1, out edge2))
		{
			// Presetting min ignores clips beyond the outer edge. With no outer hit it stays
			// float.MaxValue.
			min = entering.x - exitPoint.x;
		}
	
		for (int i = 0; i < clips.Count; i++)
		{
			var clip = clips[i];
			if (clip == current)
			{
				continue;
			}
			
			Vector2 p;
			int e1;
			int e2;
			if (GetEnteringPoint(exitPoint, clip.Polygon, out p, out e1, out e2))
			{
				var distance = p.x - exitPoint.x;
				// Strict comparison: a clip at exactly the outer distance loses to the outer
				// polygon.
				if (distance < min)
				{
					min = distance;
					entering = p;
					edge1 = e1;
					edge2 = e2;
					found = i;
				}
			}
		}
		
		return found;
	}

	/// <summary>
	/// Bridges two loops. The exiting vertex and the entering point each appear twice. Example:
	/// current 4, other 5, exiting 2 gives 3 + 1 + 5 + 1 + 2 = 12 = 4 + 5 + 3.
	/// </summary>
	private static Polygon Join(Polygon current, Polygon other, int exiting, Vector2 entering, int edge1, int edge2)
	{	
		var vertices = new Vector2[current.Vertices.Length + other.Vertices.Length + 3];
		
		int next = 0;
		// copy version of poly1 from the start to P1
		for (int i = 0; i <= exiting; i++)
		{
			vertices[next++] = current.Vertices[i];
		}
		
		// add a vertex for P2 (entering)
		vertices[next++] = entering;
		
		// continue walking around Poly2 and, upon coming back to P2 (entering), copy the rest of Poly1
		// note that Poly2 is the polygon we cross while the line goes from left to right
		int index = edge2;
		// Walks all of other once, from edge2 round to edge1.
		do
		{
			vertices[next++] = other.Vertices[index];
			index = (index + 1) % other.Vertices.Length;
		}
		while (index != edge2);
		
		vertices[next++] = entering;
		
		for (int i = exiting; i < current.Vertices.Length; i++)
		{
			vertices[next++] = current.Vertices[i];
		}
		
		return new Polygon(vertices);
	}
}
