using System.Collections.Generic;
using UnityEngine;

namespace WeilerAtherton
{
	/// <summary>
	/// Weiler-Atherton clipping. Both borders are split where they cross or touch (points closer than
	/// Epsilon are one node), each piece is kept when the result's region lies on its left and not on its right,
	/// and the kept pieces are traced into loops, turning at each node to the leftmost piece so that loops
	/// touching at a point stay apart.
	/// </summary>
	internal class Clipper
	{
		private const double Epsilon = 1e-4;

		private readonly Polygon.Operation _operation;
		private readonly IDebugger _debugger;
		private readonly List<Vector2> _nodes = new List<Vector2>();
		private readonly Dictionary<long, List<int>> _cells = new Dictionary<long, List<int>>();

		private Clipper(Polygon.Operation operation, IDebugger debugger)
		{
			_operation = operation;
			_debugger = debugger;
		}

		public static List<Polygon> Clip(Polygon subject, Polygon clip, Polygon.Operation operation, IDebugger debugger)
		{
			if (debugger != null)
				debugger.SetArguments(subject, clip);

			bool hadIntersections;
			var result = new Clipper(operation, debugger).Run(subject, clip, out hadIntersections);

			if (debugger != null)
				debugger.SetResult(result, hadIntersections);

			return result;
		}

		private List<Polygon> Run(Polygon subject, Polygon clip, out bool hadIntersections)
		{
			hadIntersections = false;
			if (!Near(subject.BoundingRect.min, subject.BoundingRect.max, clip.BoundingRect))
				return Untouched(subject, clip);

			var loops = Split(subject, clip);

			// nodes on both borders
			var inSubject = new bool[_nodes.Count];
			var shared = new bool[_nodes.Count];
			foreach (var node in loops[0])
				inSubject[node] = true;
			foreach (var node in loops[1])
				hadIntersections |= shared[node] = inSubject[node];

			if (!hadIntersections)
				return Untouched(subject, clip);

			return Trace(Classify(loops, new[] { subject.Area < 0, clip.Area < 0 }, shared));
		}

		/// <summary>
		/// Borders that neither cross nor touch: each polygon is kept whole or dropped
		/// </summary>
		private List<Polygon> Untouched(Polygon subject, Polygon clip)
		{
			var result = new List<Polygon>();

			var inClip = InRegion(clip.Vertices, clip.Area < 0, subject[0]);
			if (IsKept(inClip, inClip))
				result.Add(subject);

			var inSubject = InRegion(subject.Vertices, subject.Area < 0, clip[0]);
			if (IsKept(inSubject, inSubject))
				result.Add(new Polygon((Vector2[]) clip.Vertices.Clone()));

			if (_debugger != null)
				_debugger.SetEnterExit(new List<Vector2>(), new List<Vector2>());

			return result;
		}

		#region Splitting

		/// <summary>
		/// Node loops of both polygons, with the points where their borders cross or touch inserted
		/// </summary>
		private List<int>[] Split(Polygon subjectPolygon, Polygon clipPolygon)
		{
			var subject = subjectPolygon.Vertices;
			var clip = clipPolygon.Vertices;
			var clipBounds = clipPolygon.BoundingRect;

			// only vertices near the other polygon can meet it, the others need not be looked up
			var nodesA = Nodes(subject, clipBounds);
			var nodesB = Nodes(clip, subjectPolygon.BoundingRect);

			var splitsA = new List<KeyValuePair<double, int>>[subject.Length];
			var splitsB = new List<KeyValuePair<double, int>>[clip.Length];

			for (int i = 0; i < subject.Length; i++)
			{
				var p = subject[i];
				var q = subject[(i + 1) % subject.Length];
				if (!Near(p, q, clipBounds))
					continue;

				for (int j = 0; j < clip.Length; j++)
				{
					var r = clip[j];
					var s = clip[(j + 1) % clip.Length];

					if (!Near(p, q, Rect.MinMaxRect(Mathf.Min(r.x, s.x), Mathf.Min(r.y, s.y), Mathf.Max(r.x, s.x), Mathf.Max(r.y, s.y))))
						continue;

					// touching: a start point lies on the other edge (the end points are the next edges' start points)
					var touching = false;
					double t;
					if (OnSegment(r, p, q, out t))
					{
						AddSplit(ref splitsA[i], t, nodesB[j]);
						touching = true;
					}
					if (OnSegment(p, r, s, out t))
					{
						AddSplit(ref splitsB[j], t, nodesA[i]);
						touching = true;
					}
					if (touching || OnSegment(q, r, s, out t) || OnSegment(s, p, q, out t))
						continue;

					// crossing: each edge has its end points strictly on both sides of the other
					double u;
					if (Crosses(p, q, r, s, out t) && Crosses(r, s, p, q, out u))
					{
						var node = Node(new Vector2((float) (p.x + t * ((double) q.x - p.x)), (float) (p.y + t * ((double) q.y - p.y))));
						AddSplit(ref splitsA[i], t, node);
						AddSplit(ref splitsB[j], u, node);
					}
				}
			}

			return new[] { Loop(nodesA, splitsA), Loop(nodesB, splitsB) };
		}

		private int[] Nodes(Vector2[] vertices, Rect otherBounds)
		{
			var nodes = new int[vertices.Length];
			for (int i = 0; i < vertices.Length; i++)
			{
				var v = vertices[i];
				if (!Near(v, v, otherBounds))
				{
					nodes[i] = _nodes.Count;
					_nodes.Add(v);
				}
				else
					nodes[i] = Node(v);
			}

			return nodes;
		}

		/// <summary>
		/// The node at p: an existing node closer than Epsilon, or a new one
		/// </summary>
		private int Node(Vector2 p)
		{
			var cx = (long) System.Math.Floor(p.x / Epsilon);
			var cy = (long) System.Math.Floor(p.y / Epsilon);

			for (var x = cx - 1; x <= cx + 1; x++)
			{
				for (var y = cy - 1; y <= cy + 1; y++)
				{
					List<int> cell;
					if (!_cells.TryGetValue(x << 32 ^ (y & 0xffffffffL), out cell))
						continue;

					foreach (var node in cell)
						if ((_nodes[node] - p).sqrMagnitude <= Epsilon * Epsilon)
							return node;
				}
			}

			var key = cx << 32 ^ (cy & 0xffffffffL);
			if (!_cells.ContainsKey(key))
				_cells[key] = new List<int>();
			_cells[key].Add(_nodes.Count);
			_nodes.Add(p);

			return _nodes.Count - 1;
		}

		/// <summary>
		/// True if the bounds of segment pq and the rect are closer than Epsilon
		/// </summary>
		private static bool Near(Vector2 p, Vector2 q, Rect rect)
		{
			return Mathf.Min(p.x, q.x) <= rect.xMax + Epsilon && Mathf.Max(p.x, q.x) >= rect.xMin - Epsilon &&
				Mathf.Min(p.y, q.y) <= rect.yMax + Epsilon && Mathf.Max(p.y, q.y) >= rect.yMin - Epsilon;
		}

		private static bool OnSegment(Vector2 point, Vector2 a, Vector2 b, out double t)
		{
			double dx = (double) b.x - a.x, dy = (double) b.y - a.y;
			double px = (double) point.x - a.x, py = (double) point.y - a.y;
			var lengthSq = dx * dx + dy * dy;

			t = lengthSq > 0 ? System.Math.Max(0, System.Math.Min(1, (px * dx + py * dy) / lengthSq)) : 0;
			px -= t * dx;
			py -= t * dy;

			return px * px + py * py <= Epsilon * Epsilon;
		}

		/// <summary>
		/// True if r and s lie strictly on both sides of the line pq; t is the crossing's position on pq
		/// </summary>
		private static bool Crosses(Vector2 p, Vector2 q, Vector2 r, Vector2 s, out double t)
		{
			double dx = (double) q.x - p.x, dy = (double) q.y - p.y;
			var length = System.Math.Sqrt(dx * dx + dy * dy);
			var sideR = (dx * ((double) r.y - p.y) - dy * ((double) r.x - p.x)) / length;
			var sideS = (dx * ((double) s.y - p.y) - dy * ((double) s.x - p.x)) / length;

			t = 0;
			if (!(sideR > Epsilon && sideS < -Epsilon) && !(sideR < -Epsilon && sideS > Epsilon))
				return false;

			// where rs meets the line pq, as a fraction of pq
			var f = sideR / (sideR - sideS);
			var x = r.x + f * ((double) s.x - r.x) - p.x;
			var y = r.y + f * ((double) s.y - r.y) - p.y;
			t = (x * dx + y * dy) / (length * length);

			return true;
		}

		private static void AddSplit(ref List<KeyValuePair<double, int>> splits, double t, int node)
		{
			if (splits == null)
				splits = new List<KeyValuePair<double, int>>();
			splits.Add(new KeyValuePair<double, int>(t, node));
		}

		/// <summary>
		/// The loop of nodes: vertices with their edges' splits in order, without repeated nodes in a row
		/// </summary>
		private static List<int> Loop(int[] vertices, List<KeyValuePair<double, int>>[] splits)
		{
			var loop = new List<int>();

			for (int i = 0; i < vertices.Length; i++)
			{
				AddNode(loop, vertices[i]);

				if (splits[i] == null)
					continue;

				splits[i].Sort((x, y) => x.Key.CompareTo(y.Key));
				foreach (var split in splits[i])
					AddNode(loop, split.Value);
			}

			while (loop.Count > 1 && loop[loop.Count - 1] == loop[0])
				loop.RemoveAt(loop.Count - 1);

			return loop;
		}

		private static void AddNode(List<int> loop, int node)
		{
			if (loop.Count == 0 || loop[loop.Count - 1] != node)
				loop.Add(node);
		}

		#endregion

		#region Classifying

		private struct Edge
		{
			public int From;
			public int To;
			public bool Kept;
		}

		/// <summary>
		/// All edges of both loops, marked kept when the result's region is on their left and not on their right
		/// (an operand's region is always on the left of its own edges)
		/// </summary>
		private List<Edge> Classify(List<int>[] loops, bool[] inverted, bool[] shared)
		{
			// edges between shared nodes, which may coincide, with the loops they belong to
			var owners = new Dictionary<long, int>();
			for (int k = 0; k < 2; k++)
				for (int i = 0; i < loops[k].Count; i++)
				{
					int from = loops[k][i], to = loops[k][(i + 1) % loops[k].Count];
					if (!shared[from] || !shared[to])
						continue;

					var key = Key(from, to);
					int bits;
					owners.TryGetValue(key, out bits);
					owners[key] = bits | 1 << k;
				}

			var edges = new List<Edge>();
			var entering = _debugger != null ? new List<Vector2>() : null;
			var exiting = _debugger != null ? new List<Vector2>() : null;

			for (int k = 0; k < 2; k++)
			{
				var loop = loops[k];
				var other = 1 << (1 - k);
				var otherPoints = loops[1 - k].ConvertAll(n => _nodes[n]).ToArray();
				var firstInside = false;
				var wasInside = false;

				for (int i = 0; i < loop.Count; i++)
				{
					var edge = new Edge { From = loop[i], To = loop[(i + 1) % loop.Count] };
					int same = 0, opposite = 0;
					if (shared[edge.From] && shared[edge.To])
					{
						owners.TryGetValue(Key(edge.From, edge.To), out same);
						owners.TryGetValue(Key(edge.To, edge.From), out opposite);
					}

					// the other operand's region on each side: from its coinciding edges, else from the midpoint
					bool left, right;
					var coinciding = (same & other) != 0;
					if (coinciding || (opposite & other) != 0)
					{
						left = coinciding;
						right = (opposite & other) != 0;
					}
					else
						left = right = InRegion(otherPoints, inverted[1 - k], (_nodes[edge.From] + _nodes[edge.To]) / 2);

					// a piece both borders share in the same direction is kept once, from the subject
					edge.Kept = IsKept(left, right) && !(k == 1 && coinciding);
					edges.Add(edge);

					if (entering != null && k == 0)
					{
						if (i == 0)
							firstInside = left;
						else if (left != wasInside)
							(left ? entering : exiting).Add(_nodes[edge.From]);
						wasInside = left;
					}
				}

				if (entering != null && k == 0 && loop.Count > 0 && firstInside != wasInside)
					(firstInside ? entering : exiting).Add(_nodes[loop[0]]);
			}

			if (_debugger != null)
				_debugger.SetEnterExit(entering, exiting);

			return edges;
		}

		private long Key(int from, int to)
		{
			return (long) from * _nodes.Count + to;
		}

		/// <summary>
		/// An edge of one operand is kept when the result holds its left side (the operand's own) and not its right
		/// </summary>
		private bool IsKept(bool otherLeft, bool otherRight)
		{
			return Combine(true, otherLeft) && !Combine(false, otherRight);
		}

		private bool Combine(bool a, bool b)
		{
			return _operation == Polygon.Operation.Intersection ? a && b : a || b;
		}

		private static bool InRegion(Vector2[] points, bool inverted, Vector2 p)
		{
			return (Polygon.Winding(points, p) != 0) != inverted;
		}

		#endregion

		#region Tracing

		/// <summary>
		/// Links the kept edges into loops
		/// </summary>
		private List<Polygon> Trace(List<Edge> edges)
		{
			var outgoing = new Dictionary<int, List<int>>();
			for (int e = 0; e < edges.Count; e++)
			{
				if (!edges[e].Kept)
					continue;

				List<int> list;
				if (!outgoing.TryGetValue(edges[e].From, out list))
					outgoing[edges[e].From] = list = new List<int>();
				list.Add(e);
			}

			var result = new List<Polygon>();
			var used = new bool[edges.Count];

			for (int start = 0; start < edges.Count; start++)
			{
				if (!edges[start].Kept || used[start])
					continue;

				var loop = new List<Vector2>();
				var current = start;
				do
				{
					used[current] = true;
					loop.Add(_nodes[edges[current].From]);
					current = Next(edges, outgoing, used, current, start);

					if (current < 0)
					{
						if (_debugger != null)
							_debugger.SetLoopFailure(result.Count, loop);
						throw new UnityException("Clipping failure, loop " + result.Count + " cannot be closed after " + loop.Count + " vertices");
					}
				}
				while (current != start);

				if (loop.Count < 3)
					continue;

				var polygon = new Polygon(loop.ToArray());
				if (polygon.Area < 0 && _debugger != null)
					_debugger.AddMirror(loop[0]);

				result.Add(polygon);
			}

			return result;
		}

		/// <summary>
		/// The unused (or starting) edge leaving the current edge's end with the leftmost turn; a U-turn comes last
		/// </summary>
		private int Next(List<Edge> edges, Dictionary<int, List<int>> outgoing, bool[] used, int current, int start)
		{
			List<int> candidates;
			if (!outgoing.TryGetValue(edges[current].To, out candidates))
				return -1;

			var incoming = _nodes[edges[current].To] - _nodes[edges[current].From];
			var best = -1;
			var bestTurn = double.NegativeInfinity;

			foreach (var candidate in candidates)
			{
				if (used[candidate] && candidate != start)
					continue;

				var direction = _nodes[edges[candidate].To] - _nodes[edges[candidate].From];
				var turn = System.Math.Atan2(
					(double) incoming.x * direction.y - (double) incoming.y * direction.x,
					(double) incoming.x * direction.x + (double) incoming.y * direction.y);
				if (turn >= System.Math.PI)
					turn = -System.Math.PI;

				if (turn > bestTurn)
				{
					bestTurn = turn;
					best = candidate;
				}
			}

			return best;
		}

		#endregion
	}
}
