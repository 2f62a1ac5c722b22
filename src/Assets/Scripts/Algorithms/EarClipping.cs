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
		for (int v = 0; v < n; v++)
		{
			V[v] = v;
		}
		int nv = n;
		int count = 2 * nv;
		
		int m = nv - 1;
		for (int v = nv - 1; nv > 2; )
		{
			if (count-- <= 0)
			{
				return indices.ToArray();
			}

			int n2;
			{
				n2 = m;
				if (nv <= n2)
				{
					n2 = 0;
				}
				m = n2 + 1;
				if (nv <= m)
				{
					m = 0;
				}
				v = m + 1;
				if (nv <= v)
				{
					v = 0;
				}
			}
			
			if (!CanCut(n2, m, v, nv, V, points))
			{
				continue;
			}
			
			int a = V[n2];
			int b = V[m];
			int c = V[v];
			
			indices.Add(c);
			indices.Add(b);
			indices.Add(a);
			
			int j = m;
			for (int i = m + 1; i < nv; i++)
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
