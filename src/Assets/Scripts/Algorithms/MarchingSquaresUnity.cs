/*
 * Traces outlines from a texture's alpha channel. FindPolygons reads alpha into a float grid and
 * runs marching squares over every 2x2 cell, which gives directed segments with interpolated
 * endpoints. It then chains those segments, each end to the next start, into closed Polygons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MarchingSquares
{
	public static List<Polygon> FindPolygons(Texture2D texture, float isoValue = 0.5f, float vectCmpPrecision = 0.001f)
	{
		return SeparatePolygons(FindEdges(TextureToGrayscale(texture), isoValue), vectCmpPrecision);
	}

	private static float[,] TextureToGrayscale(Texture2D texture)
	{
		var width = texture.width;
		var height = texture.height;
		var result = new float[width, height];
		
		for (var x = 0; x < width; ++x)
		{
			for (var y = 0; y < height; ++y)
			{
				// Border pixels are stored as 0, so a shape that touches the texture edge still
				// gets a closed outline inside the grid. A 4x4 texture keeps only its inner 2x2
				// alpha values.
				if (x > 0 && x < width - 1 && y > 0 && y < height - 1)
				{
					result[x, y] = texture.GetPixel(x, y).a;
				}
				else
				{
					result[x, y] = 0.0f;
				}
			}
		}
		
		return result;
	}
	
	private static List<Pair<Vector2, Vector2>> FindEdges(float[,] grayscale, float isoValue)
	{
		var width = grayscale.GetLength(0);
		var height = grayscale.GetLength(1);
		var result = new List<Pair<Vector2, Vector2>>();
		
		var detector = new EdgeDetector(grayscale, isoValue);
		
		// The loops stop one short of width and height because each cell also reads column x + 1
		// and row y + 1.
		for (var y = 0; y < height - 1; ++y)
		{
			for (var x = 0; x < width - 1; ++x)
			{
				detector.CollectEdges(result, x, y);
			}
		}

		return result;
	}
	
	private class EdgeDetector
	{
		private readonly float[,] _grayscale;
		private readonly float _isoValue;
		/// <summary>
		/// _vertex and _value are scratch buffers that each cell overwrites. The corners run 0
		/// (x,y), 1 (x,y+1), 2 (x+1,y+1), 3 (x+1,y), and CollectEdges and Interp index them in that
		/// order.
		/// </summary>
		private readonly Vector2[] _vertex = new Vector2[4];
		private readonly float[] _value = new float[4];
		
		public EdgeDetector(float[,] grayscale, float isoValue)
		{
			_grayscale = grayscale;
			_isoValue = isoValue;
		}
		
		public void CollectEdges(ICollection<Pair<Vector2, Vector2>> edges, int x, int y)
		{
			// The 0.5 offset puts the cell corners at pixel centres.
			const float offset = 0.5f;

			_vertex[0].x = x + offset;
			_vertex[0].y = y + offset;
			
			_vertex[1].x = x + offset;
			_vertex[1].y = y + 1.0f + offset;
			
			_vertex[2].x = x + 1.0f + offset;
			_vertex[2].y = y + 1.0f + offset;
			
			_vertex[3].x = x + 1.0f + offset;
			_vertex[3].y = y + offset;

			_value[0] = _grayscale[x, y];
			_value[1] = _grayscale[x, y + 1];
			_value[2] = _grayscale[x + 1, y + 1];
			_value[3] = _grayscale[x + 1, y];
			
			CollectEdges(edges);
		}
		
		private int GetMask()
		{	
			var mask = 0;
			
			for (var i = 0; i < _value.Length; ++i)
			{
				if (_value[i] >= _isoValue)
				{
					// Bit i is set when corner i is at or above the iso value. For example, with
					// corners 0 and 3 inside, the mask is 1 | 8 = 9.
					mask |= 1 << i;
				}
			}
			
			return mask;
		}
		
		private Vector2 Interp(int a, int b)
		{
			// Interp is only called across a corner pair where one value is at or above isoValue
			// and the other below it, so the divisor is never zero. With isoValue 0.5, _value[a]
			// 0.2 and _value[b] 1.0, f = 0.3 / 0.8 = 0.375 of the way from a to b.
			var f = (_isoValue - _value[a]) / (_value[b] - _value[a]);
			
			return _vertex[a] + f * (_vertex[b] - _vertex[a]);
		}
		
		private void CollectEdges(ICollection<Pair<Vector2, Vector2>> edges)
		{
			// Masks 0 and 15 add no segment. The saddle masks 5 and 10 add two segments each, and
			// the choice between them is fixed rather than taken from the cell centre.
			switch (GetMask())
			{
				case 1:
					edges.Add(new Pair<Vector2, Vector2>(Interp(3, 0), Interp(0, 1)));
					break;
				case 2:
					edges.Add(new Pair<Vector2, Vector2>(Interp(0, 1), Interp(1, 2)));
					break;
				case 3:
					edges.Add(new Pair<Vector2, Vector2>(Interp(3, 0), Interp(1, 2)));
					break;
				case 4:
					edges.Add(new Pair<Vector2, Vector2>(Interp(1, 2), Interp(2, 3)));
					break;
				case 5:
					edges.Add(new Pair<Vector2, Vector2>(Interp(3, 0), Interp(0, 1)));
					edges.Add(new Pair<Vector2, Vector2>(Interp(1, 2), Interp(2, 3)));
					break;
				case 6:
					edges.Add(new Pair<Vector2, Vector2>(Interp(0, 1), Interp(2, 3)));
					break;
				case 7:
					edges.Add(new Pair<Vector2, Vector2>(Interp(3, 0), Interp(2, 3)));
					break;
				case 8:
					edges.Add(new Pair<Vector2, Vector2>(Interp(2, 3), Interp(3, 0)));
					break;
				case 9:
					edges.Add(new Pair<Vector2, Vector2>(Interp(2, 3), Interp(0, 1)));
					break;
				case 10:
					edges.Add(new Pair<Vector2, Vector2>(Interp(0, 1), Interp(1, 2)));
					edges.Add(new Pair<Vector2, Vector2>(Interp(2, 3), Interp(3, 0)));
					break;
				case 11:
					edges.Add(new Pair<Vector2, Vector2>(Interp(2, 3), Interp(1, 2)));
					break;
				case 12:
					edges.Add(new Pair<Vector2, Vector2>(Interp(1, 2), Interp(3, 0)));
					break;
				case 13:
					edges.Add(new Pair<Vector2, Vector2>(Interp(1, 2), Interp(0, 1)));
					break;
				case 14:
					edges.Add(new Pair<Vector2, Vector2>(Interp(0, 1), Interp(3, 0)));
					break;
			}
		}
	}
	
	private static List<Polygon> SeparatePolygons(List<Pair<Vector2, Vector2>> edges, float vectCmpPrecision)
	{
		var comparer = new Vector2Ext.Comparer(vectCmpPrecision);
		var dictionary = new Dictionary<Vector2, Vector2>(comparer);

		foreach (var edge in edges)
		{
			// Each segment start is a key, compared within vectCmpPrecision. A second segment
			// starting at the same point makes Dictionary.Add throw.
			dictionary.Add(edge.First, edge.Second);
		}
		
		var result = new List<Polygon>();
		
		while (dictionary.Keys.Count > 0)
		{
			var key = dictionary.Keys.First();
			Vector2 next;
			var vertices = new List<Vector2> { key };
			
			// Each key is removed once it is followed. When the walk reaches the start point
			// again, that key is already gone and the loop ends there, so the start is appended
			// twice.
			while (dictionary.TryGetValue(key, out next))
			{
				dictionary.Remove(key);
				vertices.Add(next);
				key = next;
			}
			
			// More than 3 entries means at least three distinct points plus the repeated start.
			// Chains that do not return to their start are discarded.
			if (vertices.Count > 3 && comparer.Equals(vertices.First(), vertices.Last()))
			{
				vertices.RemoveAt(vertices.Count - 1);
				result.Add(new Polygon(vertices.ToArray()));	
			}
		}

		return result;
	}
}
