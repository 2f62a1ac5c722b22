/*
 * Triangulates a simple polygon by ear clipping. Triangulate keeps V, the indices of vertices not
 * yet clipped, and walks consecutive triples u, v, w around it. CanCut accepts a triple only when
 * its triangle turns the right way and holds no other remaining vertex. Each accepted ear adds
 * three indices and removes its middle vertex from V.
 */
using UnityEngine;
using System.Collections.Generic;

public class EarClipping
{
	public static int[] Triangulate(Polygon polygon)
	{
		Vector2[] points = polygon.Vertices;
		List<int> indices = new List<int>();
		if (!polygon.IsValid)
		{
			return null;
		}
		
		int n = points.Length;
		int[] V = new int[n];
		for (int i = 0; i < n; i++)
		{
			V[i] = i;
		}
		int nv = n;
		int count = 2 * nv;
		
		int v = nv - 1;
		for (int w = nv - 1; nv > 2; )
		{
			// After 2 * nv tries in a row with no cut, for example 8 when four vertices remain,
			// the loop gives up and returns the triangles found so far.
			if (count-- <= 0)
			{
				return indices.ToArray();
			}

			int u;
			{
				u = v;
				if (nv <= u)
				{
					u = 0;
				}
				v = u + 1;
				if (nv <= v)
				{
					v = 0;
				}
				w = v + 1;
				if (nv <= w)
				{
					w = 0;
				}
			}
			
			if (!CanCut(u, v, w, nv, V, points))
			{
				continue;
			}
			
			int a = V[u];
			int b = V[v];
			int c = V[w];
			
			indices.Add(c);
			indices.Add(b);
			indices.Add(a);
			
			int j = v;
			for (int i = v + 1; i < nv; i++)
			{
				V[j] = V[i];
				j++;
			}
			
			nv--;
			count = 2 * nv;
		}
		
		return indices.ToArray();
	}
	
	private static bool CanCut(int u, int v, int w, int n, int[] V, Vector2[] points)
	{
		Vector2 a = points[V[u]];
		Vector2 b = points[V[v]];
		Vector2 c = points[V[w]];
		
		// A triple whose Vector2Ext.Cross value is not above Mathf.Epsilon is rejected, so
		// collinear triples (value 0) are never clipped.
		if (Mathf.Epsilon > Vector2Ext.Cross(b - a, c - a))
		{
			return false;
		}
		
		for (int i = 0; i < n; i++)
		{
			if (i == u || i == v || i == w)
			{
				continue;
			}
			
			Vector2 p = points[V[i]];
			
			if (
				p != a &&
				p != b &&
				p != c &&
				Vector2Ext.InsideTriangle(a, b, c, p))
			{
				return false;
			}
		}
		
		return true;
	}
}
