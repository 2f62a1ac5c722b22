// Stand-in for the Unity engine (UnityEngine.dll): the geometry and the simulation behind Physics2D.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// A collider's shape in world space: a circle, solid polygons (even-odd), or an open or closed chain of edges.
    internal sealed class Shape
    {
        public enum Kind { Circle, Polygons, Chain }

        public Kind Type;
        public Vector2 Center;
        public float Radius;
        public Vector2[][] Rings = new Vector2[0][];
        /// The edges: from SA[i] to SB[i].
        public Vector2[] SA = new Vector2[0], SB = new Vector2[0];
        public Rect Bounds;

        public static Shape Circle(Vector2 c, float r) =>
            new Shape { Type = Kind.Circle, Center = c, Radius = r, Bounds = new Rect(c.x - r, c.y - r, 2 * r, 2 * r) };
        public static Shape Polygon(Vector2[] ring) => Make(Kind.Polygons, new[] { ring });
        public static Shape Polygons(IEnumerable<Vector2[]> rings) => Make(Kind.Polygons, rings.Where(r => r.Length > 0).ToArray());
        public static Shape Chain(Vector2[] points) => Make(Kind.Chain, new[] { points });

        static Shape Make(Kind kind, Vector2[][] rings)
        {
            var a = new List<Vector2>();
            var b = new List<Vector2>();
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var ring in rings)
                for (var i = 0; i < ring.Length; i++)
                {
                    var v = ring[i];
                    x0 = Mathf.Min(x0, v.x); y0 = Mathf.Min(y0, v.y); x1 = Mathf.Max(x1, v.x); y1 = Mathf.Max(y1, v.y);
                    if (ring.Length > 1 && (kind == Kind.Polygons || i < ring.Length - 1)) { a.Add(v); b.Add(ring[(i + 1) % ring.Length]); }
                }
            return new Shape { Type = kind, Rings = rings, SA = a.ToArray(), SB = b.ToArray(), Bounds = x0 <= x1 ? Rect.MinMaxRect(x0, y0, x1, y1) : new Rect() };
        }

        public static Shape Box(Vector2 center, Vector2 size, float angle)
        {
            var q = Quaternion.Euler(0, 0, angle);
            var h = size / 2f;
            return Polygon(new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) }
                .Select(v => center + (Vector2)(q * v)).ToArray());
        }

        public bool Solid => Type != Kind.Chain;

        public static bool Touch(Rect a, Rect b, float pad = 0f) =>
            a.xMin <= b.xMax + pad && b.xMin <= a.xMax + pad && a.yMin <= b.yMax + pad && b.yMin <= a.yMax + pad;

        public static Vector2 EdgeNormal(Vector2 a, Vector2 b)
        {
            var e = b - a;
            return e.sqrMagnitude > 1e-10f ? new Vector2(e.y, -e.x).normalized : Vector2.up;
        }

        public bool Contains(Vector2 p)
        {
            if (Type == Kind.Chain || p.x < Bounds.xMin || p.x > Bounds.xMax || p.y < Bounds.yMin || p.y > Bounds.yMax) return false;
            if (Type == Kind.Circle) return (p - Center).sqrMagnitude <= Radius * Radius;
            var inside = false;
            for (var i = 0; i < SA.Length; i++)
            {
                Vector2 a = SA[i], b = SB[i];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        public static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            var ab = b - a;
            var l = ab.sqrMagnitude;
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / l);
        }

        /// The nearest point of the boundary, and the normal there pointing out of the shape (for a chain: toward p).
        public Vector2 ClosestOnBoundary(Vector2 p, out Vector2 normal)
        {
            if (Type == Kind.Circle)
            {
                var d = p - Center;
                normal = d.sqrMagnitude > 1e-9f ? d.normalized : Vector2.up;
                return Center + normal * Radius;
            }
            var best = p;
            var bestD = float.MaxValue;
            var seg = -1;
            for (var i = 0; i < SA.Length; i++)
            {
                var c = ClosestOnSegment(SA[i], SB[i], p);
                var d = (p - c).sqrMagnitude;
                if (d < bestD) { bestD = d; best = c; seg = i; }
            }
            var away = Contains(p) ? best - p : p - best;
            if (away.sqrMagnitude > 1e-9f) normal = away.normalized;
            else if (seg < 0) normal = Vector2.up;
            else
            {
                normal = EdgeNormal(SA[seg], SB[seg]);
                if (Contains(best + normal * 1e-3f)) normal = -normal;
            }
            return best;
        }

        /// 0 inside a solid shape, else the distance to the boundary.
        public float Distance(Vector2 p)
        {
            if (Type == Kind.Circle) return Mathf.Max(0f, (p - Center).magnitude - Radius);
            if (Contains(p)) return 0f;
            var best = float.MaxValue;
            for (var i = 0; i < SA.Length; i++) best = Mathf.Min(best, (p - ClosestOnSegment(SA[i], SB[i], p)).sqrMagnitude);
            return Mathf.Sqrt(best);
        }

        /// The first time t in [0, max] at which a ray (or a circle of the given radius swept along it) touches the shape.
        /// Starting inside a solid shape (or overlapping anything with a circle) hits at 0 when queriesStartInColliders.
        public bool Cast(Vector2 o, Vector2 d, float max, float radius, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -d;
            if ((Solid || radius > 0f) && o.x >= Bounds.xMin - radius && o.x <= Bounds.xMax + radius && o.y >= Bounds.yMin - radius &&
                o.y <= Bounds.yMax + radius && Distance(o) <= radius) return Physics2D.queriesStartInColliders;
            var best = float.MaxValue;
            if (Type == Kind.Circle)
            {
                if (RayCircle(o, d, Center, Radius + radius, out var tc)) { best = tc; normal = (o + d * tc - Center).normalized; }
            }
            else
                for (var i = 0; i < SA.Length; i++)
                {
                    Vector2 a = SA[i], b = SB[i];
                    var n = EdgeNormal(a, b);
                    if (Vector2.Dot(n, d) > 0) n = -n;
                    if (RaySegment(o, d, a + n * radius, b + n * radius, out var ts) && ts < best) { best = ts; normal = n; }
                    if (radius <= 0f) continue;
                    if (RayCircle(o, d, a, radius, out var ta) && ta < best) { best = ta; normal = (o + d * ta - a).normalized; }
                    if (RayCircle(o, d, b, radius, out var tb) && tb < best) { best = tb; normal = (o + d * tb - b).normalized; }
                }
            if (best == float.MaxValue || best > max) { normal = -d; return false; }
            t = best;
            return true;
        }

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            t = 0f;
            var m = o - c;
            var b = Vector2.Dot(m, d);
            var cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            var disc = b * b - cc;
            if (disc < 0f) return false;
            t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            return true;
        }

        static bool RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            var e = b - a;
            var den = d.x * e.y - d.y * e.x;
            if (Mathf.Abs(den) < 1e-12f) return false;
            var ao = a - o;
            t = (ao.x * e.y - ao.y * e.x) / den;
            var u = (ao.x * d.y - ao.y * d.x) / den;
            return t >= 0f && u >= 0f && u <= 1f;
        }

        public bool Overlaps(Shape other)
        {
            if (!Touch(Bounds, other.Bounds)) return false;
            if (Type == Kind.Circle) return other.Distance(Center) <= Radius;
            if (other.Type == Kind.Circle) return Distance(other.Center) <= other.Radius;
            foreach (var ring in other.Rings) foreach (var v in ring) if (Contains(v)) return true;
            foreach (var ring in Rings) foreach (var v in ring) if (other.Contains(v)) return true;
            for (var i = 0; i < SA.Length; i++)
                for (var j = 0; j < other.SA.Length; j++)
                    if (SegmentsCross(SA[i], SB[i], other.SA[j], other.SB[j])) return true;
            return false;
        }

        static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float Cross(Vector2 p, Vector2 q, Vector2 r) => (q.x - p.x) * (r.y - p.y) - (q.y - p.y) * (r.x - p.x);
            return (Cross(c, d, a) > 0) != (Cross(c, d, b) > 0) && (Cross(a, b, c) > 0) != (Cross(a, b, d) > 0);
        }
    }

    /// The registries of colliders and bodies, the queries, and the fixed step with its contact messages.
    internal static class Physics2DWorld
    {
        const float Skin = 0.001f, Slop = 0.005f, MaxCorrection = 0.2f, BounceThreshold = 1f;
        const int VelocityIterations = 8, PositionIterations = 2;

        /// Every body made (its constructor adds it); the destroyed are dropped at each step.
        public static readonly List<Rigidbody2D> Bodies = new List<Rigidbody2D>();
        public static int BodyGeneration;
        static readonly bool[,] _ignored = new bool[32, 32];
        static int _stamp, _query, _polledFrame = -1, _checked;

        /// Colliders are filed: static ones (no body) in a grid, assumed still (a few are checked each frame, and one
        /// that moved or gained a body becomes a mover); those on bodies in a grid of movers, refiled each frame and
        /// after each step; new or reshaped ones wait as pending, and every query looks at them. Prefab colliders are
        /// dropped. A query checks the colliders filed in the cells it crosses: a body that game code moved is seen
        /// at its new place if the query meets its old one, else from the next frame.
        public enum Slot { Pending, Static, Mover, Dropped }
        static readonly List<Collider2D> _pending = new List<Collider2D>(), _statics = new List<Collider2D>(), _movers = new List<Collider2D>();
        static readonly List<Collider2D> _found = new List<Collider2D>();
        static readonly Grid _staticGrid = new Grid(), _moverGrid = new Grid();
        static readonly List<Rigidbody2D> _live = new List<Rigidbody2D>();
        static readonly List<Entry> _entries = new List<Entry>();
        static readonly List<Pair> _pairs = new List<Pair>();
        /// The pairs touching after the last step, by instance ids.
        static Dictionary<(int, int), Pair> _touching = new Dictionary<(int, int), Pair>(), _next = new Dictionary<(int, int), Pair>();

        sealed class Entry { public Collider2D C; public Rigidbody2D B; public Rect R; public bool Dynamic; }

        sealed class Pair
        {
            public Collider2D A, B;
            public Rigidbody2D RA, RB;
            public bool Trigger, Touching;
            public float Friction, Bounce;
            public readonly List<Contact> Pts = new List<Contact>();
            public Contact[] Contacts;
        }

        /// A contact point; N points from B toward A.
        struct Contact { public Vector2 P, N, RA, RB; public float D, Jn, Jt, Kn, Kt, Target; }

        public static void IgnoreLayers(int a, int b, bool ignore) { _ignored[a, b] = ignore; _ignored[b, a] = ignore; }
        public static bool LayersIgnored(int a, int b) => _ignored[a & 31, b & 31];

        public static void Register(Collider2D c) => _pending.Add(c);

        public static void Refile(Collider2D c)
        {
            if (c._slot != Slot.Static) return;
            c._slot = Slot.Pending;
            _pending.Add(c);
        }

        static bool Dead(Collider2D c) => c._destroyed || c.gameObject._destroyed;

        /// Once a frame: checks some statics, files the pending, refiles the movers.
        static void Poll()
        {
            if (_polledFrame == Time.frameCount) return;
            _polledFrame = Time.frameCount;
            var rebuild = _statics.RemoveAll(c => c._slot != Slot.Static || Dead(c)) > 0;
            for (var n = 0; n < Mathf.Min(64, _statics.Count); n++)
            {
                var c = _statics[_checked = (_checked + 1) % _statics.Count];
                if (ReferenceEquals(c.WorldShape(), c._filed) && ReferenceEquals(c.Body, null)) continue;
                c._moved = rebuild = true;
                c._slot = Slot.Mover;
                _movers.Add(c);
            }
            if (rebuild) _statics.RemoveAll(c => c._slot != Slot.Static);
            foreach (var c in _pending)
            {
                if (Dead(c) || c._slot != Slot.Pending) continue;
                if (!c.gameObject.scene.IsValid()) c._slot = Slot.Dropped;
                else if (c._moved || !ReferenceEquals(c.Body, null)) { c._slot = Slot.Mover; _movers.Add(c); }
                else { c._slot = Slot.Static; c._filed = c.WorldShape(); _statics.Add(c); rebuild = true; }
            }
            _pending.Clear();
            if (rebuild) _staticGrid.Build(_statics);
            RefileMovers();
        }

        static void RefileMovers()
        {
            _movers.RemoveAll(Dead);
            foreach (var c in _movers) c._filed = c.WorldShape();
            _moverGrid.Build(_movers);
        }

        /// Colliders filed into square cells by the bounds of their _filed shape.
        sealed class Grid
        {
            Collider2D[][] _cells = new Collider2D[1][];
            Rect _rect;
            float _size = 1f;
            int _nx = 1, _ny = 1;

            public void Build(List<Collider2D> colliders)
            {
                _rect = colliders.Count == 0 ? new Rect() : colliders.Select(c => c._filed.Bounds).Aggregate((a, b) =>
                    Rect.MinMaxRect(Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin), Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax)));
                _size = Mathf.Max(0.25f, Mathf.Sqrt(_rect.width * _rect.height / Mathf.Max(1, colliders.Count)), Mathf.Max(_rect.width, _rect.height) / 256f);
                _nx = Mathf.Max(1, Mathf.CeilToInt(_rect.width / _size));
                _ny = Mathf.Max(1, Mathf.CeilToInt(_rect.height / _size));
                var lists = new List<Collider2D>[_nx * _ny];
                foreach (var c in colliders)
                {
                    Cells(c._filed.Bounds, out var x0, out var y0, out var x1, out var y1);
                    for (var x = x0; x <= x1; x++)
                        for (var y = y0; y <= y1; y++)
                            (lists[x * _ny + y] ??= new List<Collider2D>()).Add(c);
                }
                _cells = lists.Select(l => l?.ToArray()).ToArray();
            }

            void Cells(Rect r, out int x0, out int y0, out int x1, out int y1)
            {
                x0 = Mathf.Clamp(Mathf.FloorToInt((r.xMin - _rect.xMin) / _size), 0, _nx - 1);
                y0 = Mathf.Clamp(Mathf.FloorToInt((r.yMin - _rect.yMin) / _size), 0, _ny - 1);
                x1 = Mathf.Clamp(Mathf.FloorToInt((r.xMax - _rect.xMin) / _size), 0, _nx - 1);
                y1 = Mathf.Clamp(Mathf.FloorToInt((r.yMax - _rect.yMin) / _size), 0, _ny - 1);
            }

            /// Adds to _found those filed in the cells r meets that are in the slot and on the layers of mask, once each per query.
            public void Gather(Rect r, int mask, Slot slot)
            {
                if (!Shape.Touch(r, _rect)) return;
                Cells(r, out var x0, out var y0, out var x1, out var y1);
                for (var x = x0; x <= x1; x++)
                    for (var y = y0; y <= y1; y++)
                    {
                        var cell = _cells[x * _ny + y];
                        if (cell == null) continue;
                        for (var i = 0; i < cell.Length; i++)
                        {
                            var c = cell[i];
                            if (c._query == _query) continue;
                            c._query = _query;
                            if (c._slot == slot && (mask & 1 << c.gameObject.layer) != 0) _found.Add(c);
                        }
                    }
            }

            /// Along a ray, in pieces of two cells, so that a long diagonal does not gather a whole rectangle.
            public void Gather(Vector2 o, Vector2 d, float length, float pad, int mask, Slot slot)
            {
                if (!Clip(o, d, length, _rect, pad, out var start, out var end)) return;
                for (var s = start; s <= end; s += 2f * _size)
                {
                    Vector2 a = o + d * s, b = o + d * Mathf.Min(end, s + 2f * _size);
                    Gather(Rect.MinMaxRect(Mathf.Min(a.x, b.x) - pad, Mathf.Min(a.y, b.y) - pad, Mathf.Max(a.x, b.x) + pad, Mathf.Max(a.y, b.y) + pad), mask, slot);
                }
            }
        }

        /// The shape as filed for a static, else checked now.
        static Shape ShapeOf(Collider2D c) => c._slot == Slot.Static ? c._filed : c.WorldShape();

        /// A static a query is about to use is checked: one that moved is used as it is now, and refiled as a mover.
        static Shape Checked(Collider2D c, Shape s)
        {
            if (c._slot != Slot.Static || ReferenceEquals(s = c.WorldShape(), c._filed)) return s;
            c._moved = true;
            c._slot = Slot.Pending;
            _pending.Add(c);
            return s;
        }

        /// The colliders a query over r (or along a ray) may meet: those filed near it, and the pending.
        static List<Collider2D> Candidates(int mask, Rect r, Vector2 origin = default, Vector2 dir = default, float length = 0f, float pad = 0f)
        {
            Poll();
            _query++;
            _found.Clear();
            if (length > 0f)
            {
                _staticGrid.Gather(origin, dir, length, pad, mask, Slot.Static);
                _moverGrid.Gather(origin, dir, length, pad, mask, Slot.Mover);
            }
            else
            {
                _staticGrid.Gather(r, mask, Slot.Static);
                _moverGrid.Gather(r, mask, Slot.Mover);
            }
            _found.AddRange(_pending);
            return _found;
        }

        /// Enabled, on an active object of a loaded scene, not destroyed.
        static bool Live(Collider2D c) => c._enabledNotified && !c._destroyed;

        static bool Eligible(Collider2D c, int mask) =>
            Live(c) && (mask & 1 << c.gameObject.layer) != 0 && (Physics2D.queriesHitTriggers || !c.isTrigger);

        #region Queries

        public static RaycastHit2D Cast(Vector2 origin, Vector2 direction, float distance, int layerMask, float radius, Shape box)
        {
            var dir = direction.normalized;
            var max = dir == Vector2.zero ? 0f : Mathf.Max(0f, distance);
            var sweep = new Rect();
            if (box != null)
            {
                var b = box.Bounds;
                var d = dir * Mathf.Min(max, 1e5f);
                sweep = Rect.MinMaxRect(b.xMin + Mathf.Min(0f, d.x), b.yMin + Mathf.Min(0f, d.y), b.xMax + Mathf.Max(0f, d.x), b.yMax + Mathf.Max(0f, d.y));
            }
            var hit = new RaycastHit2D();
            var best = float.MaxValue;
            var found = box != null ? Candidates(layerMask, sweep) : Candidates(layerMask, default, origin, dir, Mathf.Max(max, 1e-4f), radius + 1e-3f);
            foreach (var c in found)
            {
                if (!Eligible(c, layerMask)) continue;
                var s = ShapeOf(c);
                if (!Hit(s, out var t, out var n, out var p) || t >= best) continue;
                if (!ReferenceEquals(s, s = Checked(c, s)) && (!Hit(s, out t, out n, out p) || t >= best)) continue;
                best = t;
                hit = new RaycastHit2D
                {
                    collider = c,
                    distance = t,
                    fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance,
                    normal = n,
                    centroid = origin + dir * t,
                    point = p,
                };
            }
            return hit;

            bool Hit(Shape s, out float t, out Vector2 n, out Vector2 p)
            {
                (t, n, p) = (0f, default, default);
                if (box != null) return Shape.Touch(sweep, s.Bounds) && BoxCast(box, s, dir, Mathf.Min(max, best), out t, out n, out p);
                if (!RayMeetsRect(origin, dir, Mathf.Min(max, best), s.Bounds, radius + 1e-4f) || !s.Cast(origin, dir, max, radius, out t, out n)) return false;
                p = origin + dir * t - (t > 0f ? n * radius : Vector2.zero);
                return true;
            }
        }

        /// The colliders containing point, or within radius of it.
        public static IEnumerable<Collider2D> Overlap(Vector2 point, float radius, int layerMask)
        {
            foreach (var c in Candidates(layerMask, Rect.MinMaxRect(point.x - radius, point.y - radius, point.x + radius, point.y + radius)).ToArray())
            {
                var s = Eligible(c, layerMask) ? ShapeOf(c) : null;
                if (s != null && Meets(s) && (ReferenceEquals(s, s = Checked(c, s)) || Meets(s))) yield return c;
            }

            bool Meets(Shape s) => Near(s.Bounds, point, radius) && (s.Contains(point) || radius > 0f && s.Distance(point) <= radius);
        }

        static bool Near(Rect b, Vector2 p, float r) => p.x >= b.xMin - r && p.x <= b.xMax + r && p.y >= b.yMin - r && p.y <= b.yMax + r;

        static bool RayMeetsRect(Vector2 o, Vector2 d, float max, Rect r, float pad) => Clip(o, d, max, r, pad, out _, out _);

        /// The part [t0, t1] of the ray within [0, max] that is inside r grown by pad.
        static bool Clip(Vector2 o, Vector2 d, float max, Rect r, float pad, out float t0, out float t1)
        {
            t0 = 0f;
            t1 = max;
            for (var k = 0; k < 2; k++)
            {
                float lo = (k == 0 ? r.xMin : r.yMin) - pad, hi = (k == 0 ? r.xMax : r.yMax) + pad, ok = o[k], dk = d[k];
                if (Mathf.Abs(dk) < 1e-9f)
                {
                    if (ok < lo || ok > hi) return false;
                    continue;
                }
                float ta = (lo - ok) / dk, tb = (hi - ok) / dk;
                t0 = Mathf.Max(t0, Mathf.Min(ta, tb));
                t1 = Mathf.Min(t1, Mathf.Max(ta, tb));
                if (t0 > t1) return false;
            }
            return true;
        }

        /// A polygon swept along dir: its first touch is a vertex of one meeting an edge of the other.
        static bool BoxCast(Shape box, Shape s, Vector2 dir, float max, out float t, out Vector2 normal, out Vector2 point)
        {
            t = 0f;
            normal = -dir;
            point = box.Bounds.center;
            if (box.Overlaps(s)) return true;
            var best = float.MaxValue;
            if (s.Type == Shape.Kind.Circle)
            {
                if (box.Cast(s.Center, -dir, max, s.Radius, out var tc, out var nc)) { best = tc; normal = -nc; point = s.Center - nc * s.Radius; }
            }
            else
            {
                foreach (var v in box.Rings[0])
                    if (s.Cast(v, dir, max, 0f, out var tv, out var nv) && tv < best) { best = tv; normal = nv; point = v + dir * tv; }
                foreach (var ring in s.Rings)
                    foreach (var w in ring)
                        if (box.Cast(w, -dir, max, 0f, out var tw, out var nw) && tw < best) { best = tw; normal = -nw; point = w; }
            }
            if (best == float.MaxValue || best > max) return false;
            t = best;
            return true;
        }

        /// <summary>
        /// This stub treats the body as a disc of its mass. The radius is half the widest side of
        /// the largest world bounds among the colliders under it, and never less than 0.5. For
        /// example, mass 2 with one 3-by-1 box gives r = 1.5 and inertia 0.5 × 2 × 2.25 = 2.25.
        /// Unity instead derives the inertia from the colliders' actual shapes and the mass.
        /// </summary>
        public static float DefaultInertia(Rigidbody2D body)
        {
            var r = 0.5f;
            foreach (var c in body.GetComponentsInChildren<Collider2D>())
            {
                var b = c.WorldShape().Bounds;
                r = Mathf.Max(r, Mathf.Max(b.width, b.height) / 2f);
            }
            return 0.5f * body.mass * r * r;
        }


        #endregion

        #region Step

        /// One fixed step, run after the FixedUpdates: forces and gravity, contacts solved on velocities,
        /// motion, overlaps pushed apart, then the collision and trigger messages.
        public static void Step()
        {
            var dt = Time.fixedDeltaTime;
            _stamp++;
            Poll();
            Bodies.RemoveAll(b => b._destroyed || b.gameObject._destroyed);
            _live.Clear();
            foreach (var b in Bodies)
            {
                if (b.simulated && b.gameObject.InScene && b.gameObject.activeInHierarchy) Integrate(b, dt);
                b._force = Vector2.zero;
                b._torque = 0f;
            }
            _live.Sort((x, y) => Depth(x.transform).CompareTo(Depth(y.transform)));
            FindPairs(dt);
            // Velocities, on the contacts found at the end of the last step, warm started with their impulses.
            foreach (var pair in _pairs)
                if (!pair.Trigger && _touching.TryGetValue(Key(pair), out var was) && !was.Trigger) Prepare(pair, was.Contacts);
            for (var i = 0; i < VelocityIterations; i++)
            {
                var change = 0f;
                foreach (var pair in _pairs) change = Mathf.Max(change, Solve(pair));
                if (change < 1e-3f) break;
            }
            Move(dt);
            for (var i = 0; i < PositionIterations; i++)
                foreach (var pair in _pairs)
                {
                    if (pair.Trigger || i > 0 && !Shifted(pair.RA) && !Shifted(pair.RB)) continue;
                    Detect(pair);
                    if (i == 0) Renew(pair);
                    Correct(pair);
                }
            foreach (var b in _live) Slide(b);
            foreach (var pair in _pairs)
                if (pair.Trigger) pair.Touching = ShapeOf(pair.A).Overlaps(ShapeOf(pair.B));
            RefileMovers();
            Dispatch();
        }

        /// A dynamic body with a slider to the world stays on its line through connectedAnchor, within the limits, moving only along it.
        static void Slide(Rigidbody2D b)
        {
            var j = b.GetComponent<SliderJoint2D>();
            if (j == null || !j.enabled || j.connectedBody != null || b.isKinematic) return;
            var axis = (Vector2)(Quaternion.Euler(0f, 0f, j.angle) * Vector3.right);
            var anchor = (Vector2)b.transform.TransformPoint(j.anchor);
            var along = Vector2.Dot(anchor - j.connectedAnchor, axis);
            var t = j.useLimits ? Mathf.Clamp(along, j.limits.min, j.limits.max) : along;
            var shift = j.connectedAnchor + axis * t - anchor;
            b.transform.position += new Vector3(shift.x, shift.y, 0f);
            var speed = Vector2.Dot(b.velocity, axis);
            b.velocity = axis * (j.useLimits && (t <= j.limits.min && speed < 0f || t >= j.limits.max && speed > 0f) ? 0f : speed);
        }

        static int Depth(Transform t) => t._parent == null ? 0 : 1 + Depth(t._parent);

        static void Integrate(Rigidbody2D b, float dt)
        {
            b._stamp = _stamp;
            _live.Add(b);
            var dynamic = !b.isKinematic;
            b._im = dynamic && b.mass > 0f ? 1f / b.mass : 0f;
            b._ii = dynamic && !b.freezeRotation ? 1f / Mathf.Max(b.inertia, 1e-6f) : 0f;
            b._com = b.worldCenterOfMass;
            if (!dynamic) return;
            b.velocity = (b.velocity + (Physics2D.gravity * b.gravityScale + b._force * b._im) * dt) / (1f + dt * b.drag);
            b.angularVelocity = b.freezeRotation ? 0f : (b.angularVelocity + b._torque * b._ii * Mathf.Rad2Deg * dt) / (1f + dt * b.angularDrag);
        }

        /// Dynamic bodies move by their velocity and turn about their centre of mass; parents are placed before children.
        static void Move(float dt)
        {
            var moves = new List<(Transform, Vector3, Quaternion)>();
            foreach (var b in _live)
            {
                // Kinematic bodies are never moved here, whereas in Unity a kinematic Rigidbody2D
                // still moves by its velocity and angularVelocity (forces and gravity just don't
                // change them), so code that sets a kinematic body's velocity sees it stay put in
                // this stub.
                if (b.isKinematic) continue;
                var t = b.transform;
                var turn = Quaternion.Euler(0f, 0f, b.angularVelocity * dt);
                var p = b._com + b.velocity * dt + (Vector2)(turn * (Vector3)((Vector2)t.position - b._com));
                moves.Add((t, new Vector3(p.x, p.y, t.position.z), turn * t.rotation));
            }
            foreach (var (t, p, q) in moves)
            {
                t.rotation = q;
                t.position = p;
            }
        }

        /// Candidate pairs: movers and pending colliders by sweep and prune over their bounds (a dynamic one's grown
        /// by its motion), and those with a body against the statics of the grid.
        static void FindPairs(float dt)
        {
            _entries.Clear();
            _pairs.Clear();
            foreach (var c in _movers.Concat(_pending))
            {
                if (!Live(c)) continue;
                var r = c.WorldShape().Bounds;
                var body = c.Body;
                if (!ReferenceEquals(body, null) && body._stamp != _stamp) continue;
                var dynamic = !ReferenceEquals(body, null) && !body.isKinematic;
                if (dynamic)
                {
                    var pad = 2f * body.velocity.magnitude * dt + 0.05f;
                    r = Rect.MinMaxRect(r.xMin - pad, r.yMin - pad, r.xMax + pad, r.yMax + pad);
                }
                _entries.Add(new Entry { C = c, B = body, R = r, Dynamic = dynamic });
            }
            _entries.Sort((x, y) => x.R.xMin.CompareTo(y.R.xMin));
            for (var i = 0; i < _entries.Count; i++)
                for (var j = i + 1; j < _entries.Count && _entries[j].R.xMin <= _entries[i].R.xMax; j++)
                    if (_entries[i].R.yMin <= _entries[j].R.yMax && _entries[j].R.yMin <= _entries[i].R.yMax) AddPair(_entries[i], _entries[j]);
            foreach (var e in _entries.ToArray())
            {
                if (ReferenceEquals(e.B, null)) continue;
                _query++;
                _found.Clear();
                _staticGrid.Gather(e.R, ~0, Slot.Static);
                foreach (var c in _found)
                    if (Live(c) && Shape.Touch(e.R, c._filed.Bounds)) AddPair(e, new Entry { C = c });
            }
        }

        static void AddPair(Entry a, Entry b)
        {
            if (ReferenceEquals(a.B, b.B)) return;
            var trigger = a.C.isTrigger || b.C.isTrigger;
            if (!trigger && !a.Dynamic && !b.Dynamic) return;
            if (LayersIgnored(a.C.gameObject.layer, b.C.gameObject.layer)) return;
            if (!trigger && a.Dynamic && b.Dynamic && (Jointed(a.B, b.B) || Jointed(b.B, a.B))) return;
            if (a.C.GetInstanceID() > b.C.GetInstanceID()) (a, b) = (b, a);
            _pairs.Add(new Pair { A = a.C, B = b.C, RA = a.B, RB = b.B, Trigger = trigger });
        }

        static bool Jointed(Rigidbody2D a, Rigidbody2D b) =>
            a.GetComponents<Joint2D>().Any(j => j.enabled && !j.enableCollision && ReferenceEquals(j.connectedBody, b));

        static void Detect(Pair pair)
        {
            pair.Pts.Clear();
            Collide(ShapeOf(pair.A), ShapeOf(pair.B), pair.Pts);
            if (pair.A is BoxCollider2D && pair.B is BoxCollider2D) BoxContact(ShapeOf(pair.A), ShapeOf(pair.B), pair.Pts);
        }

        static void Prepare(Pair pair, Contact[] contacts)
        {
            PhysicsMaterial2D ma = pair.A.sharedMaterial, mb = pair.B.sharedMaterial;
            pair.Friction = Mathf.Sqrt((ma != null ? ma.friction : 0.4f) * (mb != null ? mb.friction : 0.4f));
            pair.Bounce = Mathf.Max(ma != null ? ma.bounciness : 0f, mb != null ? mb.bounciness : 0f);
            pair.Contacts = contacts;
            for (var i = 0; i < contacts.Length; i++)
            {
                ref var c = ref contacts[i];
                c.RA = pair.RA != null ? c.P - pair.RA._com : Vector2.zero;
                c.RB = pair.RB != null ? c.P - pair.RB._com : Vector2.zero;
                var t = new Vector2(-c.N.y, c.N.x);
                c.Kn = K(pair.RA, c.RA, c.N) + K(pair.RB, c.RB, c.N);
                c.Kt = K(pair.RA, c.RA, t) + K(pair.RB, c.RB, t);
                var vn = Vector2.Dot(RelVel(pair, c), c.N);
                c.Target = vn < -BounceThreshold ? -pair.Bounce * vn : 0f;
                Impulse(pair.RA, c.RA, c.N * c.Jn + t * c.Jt);
                Impulse(pair.RB, c.RB, c.N * -c.Jn - t * c.Jt);
            }
        }

        /// The contacts found after moving: they decide what touches, and keep the impulses of the ones solved (same count, same order).
        static void Renew(Pair pair)
        {
            var fresh = pair.Pts.ToArray();
            if (pair.Contacts != null && pair.Contacts.Length == fresh.Length)
                for (var i = 0; i < fresh.Length; i++) (fresh[i].Jn, fresh[i].Jt) = (pair.Contacts[i].Jn, pair.Contacts[i].Jt);
            pair.Contacts = fresh;
            pair.Touching = fresh.Length > 0;
        }

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
        static float K(Rigidbody2D b, Vector2 r, Vector2 n) => ReferenceEquals(b, null) ? 0f : b._im + b._ii * Cross(r, n) * Cross(r, n);
        static Vector2 RelVel(Pair p, Contact c) => PointVel(p.RA, c.RA) - PointVel(p.RB, c.RB);
        static Vector2 PointVel(Rigidbody2D b, Vector2 r) =>
            ReferenceEquals(b, null) || b._im == 0f && b._ii == 0f ? Vector2.zero : b.velocity + new Vector2(-r.y, r.x) * (b.angularVelocity * Mathf.Deg2Rad);

        static void Impulse(Rigidbody2D b, Vector2 r, Vector2 j)
        {
            if (ReferenceEquals(b, null)) return;
            b.velocity += j * b._im;
            b.angularVelocity += b._ii * Cross(r, j) * Mathf.Rad2Deg;
        }

        /// Sequential impulses: Coulomb friction along the tangent, then the normal impulse (never pulling).
        static float Solve(Pair pair)
        {
            var change = 0f;
            for (var i = 0; i < (pair.Contacts?.Length ?? 0); i++)
            {
                ref var c = ref pair.Contacts[i];
                if (c.Kn <= 0f) continue;
                var t = new Vector2(-c.N.y, c.N.x);
                float jt = c.Jt, jn = c.Jn;
                c.Jt = Mathf.Clamp(jt - Vector2.Dot(RelVel(pair, c), t) / c.Kt, -pair.Friction * c.Jn, pair.Friction * c.Jn);
                Impulse(pair.RA, c.RA, t * (c.Jt - jt));
                Impulse(pair.RB, c.RB, t * (jt - c.Jt));
                c.Jn = Mathf.Max(0f, jn + (c.Target - Vector2.Dot(RelVel(pair, c), c.N)) / c.Kn);
                Impulse(pair.RA, c.RA, c.N * (c.Jn - jn));
                Impulse(pair.RB, c.RB, c.N * (jn - c.Jn));
                change = Mathf.Max(change, Mathf.Abs(c.Jn - jn) * c.Kn + Mathf.Abs(c.Jt - jt) * c.Kt);
            }
            return change;
        }

        /// Pushes the bodies apart along the deepest contact, by inverse mass, leaving a small overlap.
        static void Correct(Pair pair)
        {
            if (pair.Pts.Count == 0) return;
            var c = pair.Pts.Aggregate((x, y) => y.D > x.D ? y : x);
            float ima = pair.RA?._im ?? 0f, imb = pair.RB?._im ?? 0f;
            if (c.D <= Slop || ima + imb <= 0f) return;
            var d = c.N * (Mathf.Min(c.D - Slop, MaxCorrection) / (ima + imb));
            Shift(pair.RA, d * ima);
            Shift(pair.RB, d * -imb);
        }

        static void Shift(Rigidbody2D b, Vector2 d)
        {
            if (ReferenceEquals(b, null) || d.sqrMagnitude == 0f) return;
            b.transform.position += new Vector3(d.x, d.y, 0f);
            b._shifted = _stamp;
        }

        static bool Shifted(Rigidbody2D b) => !ReferenceEquals(b, null) && b._shifted == _stamp;

        #endregion

        #region Contacts

        /// The contacts of a with b, normals pointing from b toward a, depth > 0 where they overlap.
        static void Collide(Shape a, Shape b, List<Contact> pts)
        {
            if (!Shape.Touch(a.Bounds, b.Bounds, Skin)) return;
            if (a.Type == Shape.Kind.Circle) CircleContacts(a.Center, a.Radius, b, pts, 1f);
            else if (b.Type == Shape.Kind.Circle) CircleContacts(b.Center, b.Radius, a, pts, -1f);
            else if (a.Solid && b.Solid) { VertexContacts(a, b, pts, 1f); VertexContacts(b, a, pts, -1f); }
            else if (a.Solid) ChainContacts(a, b, pts, 1f);
            else if (b.Solid) ChainContacts(b, a, pts, -1f);
        }

        static void Add(List<Contact> pts, Vector2 p, Vector2 n, float depth, float sign)
        {
            if (depth > -Skin) pts.Add(new Contact { P = p, N = n * sign, D = depth });
        }

        /// A circle against a shape; normals point from the shape toward the circle.
        static void CircleContacts(Vector2 c, float r, Shape s, List<Contact> pts, float sign)
        {
            if (s.Type == Shape.Kind.Circle)
            {
                var d = c - s.Center;
                var m = d.magnitude;
                var n = m > 1e-5f ? d / m : Vector2.up;
                Add(pts, s.Center + n * s.Radius, n, r + s.Radius - m, sign);
                return;
            }
            if (s.Contains(c))
            {
                var q = s.ClosestOnBoundary(c, out var n);
                Add(pts, q, n, r + (q - c).magnitude, sign);
                return;
            }
            var last = new Vector2(float.NaN, 0f);
            var reach = r + Skin;
            for (var i = 0; i < s.SA.Length; i++)
            {
                Vector2 a = s.SA[i], b = s.SB[i];
                if (a.x < c.x - reach && b.x < c.x - reach || a.x > c.x + reach && b.x > c.x + reach ||
                    a.y < c.y - reach && b.y < c.y - reach || a.y > c.y + reach && b.y > c.y + reach) continue;
                var q = Shape.ClosestOnSegment(a, b, c);
                var d = c - q;
                var m = d.magnitude;
                if (m >= r + Skin || (q - last).sqrMagnitude < 1e-10f) continue;
                last = q;
                Add(pts, q, m > 1e-5f ? d / m : Shape.EdgeNormal(s.SA[i], s.SB[i]), r - m, sign);
            }
        }

        /// The vertices of a inside the solid b, pushed out through b's nearest edge.
        static void VertexContacts(Shape a, Shape b, List<Contact> pts, float sign)
        {
            foreach (var ring in a.Rings)
                foreach (var v in ring)
                    if (b.Contains(v))
                    {
                        var q = b.ClosestOnBoundary(v, out var n);
                        Add(pts, v, n, (q - v).magnitude, sign);
                    }
        }

        /// Two boxes overlapping deeper than their vertices show (at one place, one inside the other, crossed): a contact
        /// between their centres along the axis of least overlap.
        static void BoxContact(Shape a, Shape b, List<Contact> pts)
        {
            var c = new Contact { P = (a.Bounds.center + b.Bounds.center) / 2f, D = float.MaxValue };
            foreach (var s in new[] { a, b })
                for (var i = 0; i < 2; i++)
                {
                    var n = Shape.EdgeNormal(s.SA[i], s.SB[i]);
                    float amin = a.SA.Min(v => Vector2.Dot(v, n)), amax = a.SA.Max(v => Vector2.Dot(v, n));
                    float bmin = b.SA.Min(v => Vector2.Dot(v, n)), bmax = b.SA.Max(v => Vector2.Dot(v, n));
                    if (bmax - amin < c.D) (c.D, c.N) = (bmax - amin, n);
                    if (amax - bmin < c.D) (c.D, c.N) = (amax - bmin, -n);
                }
            if (c.D > pts.Select(p => p.D).DefaultIfEmpty(0f).Max() + Slop) pts.Add(c);
        }

        /// A solid polygon against an edge chain: its vertices behind an edge (seen from its centre), and the chain's vertices inside it.
        static void ChainContacts(Shape a, Shape chain, List<Contact> pts, float sign)
        {
            var centre = a.Bounds.center;
            for (var i = 0; i < chain.SA.Length; i++)
            {
                Vector2 p0 = chain.SA[i], e = chain.SB[i] - p0;
                if (e.sqrMagnitude < 1e-12f || !Shape.Touch(a.Bounds, Rect.MinMaxRect(Mathf.Min(p0.x, p0.x + e.x), Mathf.Min(p0.y, p0.y + e.y),
                        Mathf.Max(p0.x, p0.x + e.x), Mathf.Max(p0.y, p0.y + e.y)), Skin)) continue;
                var n = Shape.EdgeNormal(p0, p0 + e);
                if (Vector2.Dot(centre - p0, n) < 0f) n = -n;
                foreach (var ring in a.Rings)
                    foreach (var v in ring)
                    {
                        var u = Vector2.Dot(v - p0, e) / e.sqrMagnitude;
                        var h = Vector2.Dot(v - p0, n);
                        if (u >= 0f && u <= 1f && h < Skin) Add(pts, v, n, -h, sign);
                    }
            }
            foreach (var ring in chain.Rings)
                foreach (var v in ring)
                    if (a.Contains(v))
                    {
                        var q = a.ClosestOnBoundary(v, out var n);
                        Add(pts, v, -n, (q - v).magnitude, sign);
                    }
        }

        #endregion

        #region Messages

        /// Enter on the first step two colliders touch, Stay on each later one, Exit when they part.
        /// Contacts of destroyed, disabled or deactivated colliders end silently.
        static void Dispatch()
        {
            _next.Clear();
            var events = new List<(Pair, string)>();
            foreach (var p in _pairs)
            {
                if (!p.Touching) continue;
                var key = Key(p);
                _next[key] = p;
                var stay = _touching.TryGetValue(key, out var was) && was.Trigger == p.Trigger;
                events.Add((p, (p.Trigger ? "OnTrigger" : "OnCollision") + (stay ? "Stay2D" : "Enter2D")));
            }
            // Pairs that stopped touching because a collider was destroyed, disabled or
            // deactivated are dropped here without an Exit message. With Unity's default setting,
            // Exit messages are sent when a collider is disabled or deactivated.
            var exits = _touching.Where(kv => !(_next.TryGetValue(kv.Key, out var now) && now.Trigger == kv.Value.Trigger))
                .Select(kv => kv.Value).Where(p => Live(p.A) && Live(p.B)).ToArray();
            (_touching, _next) = (_next, _touching);
            foreach (var p in exits) Notify(p, p.Trigger ? "OnTriggerExit2D" : "OnCollisionExit2D", true);
            foreach (var (p, message) in events) Notify(p, message, false);
        }

        static (int, int) Key(Pair p) => (p.A.GetInstanceID(), p.B.GetInstanceID());

        static void Notify(Pair p, string message, bool exit)
        {
            Deliver(p.A, message, p.Trigger ? (object)p.B : Collision(p, p.A, p.B, 1f, exit));
            Deliver(p.B, message, p.Trigger ? (object)p.A : Collision(p, p.B, p.A, -1f, exit));
        }

        /// What self receives: collider is the other one, and the normals point from the other toward self.
        static Collision2D Collision(Pair p, Collider2D self, Collider2D other, float sign, bool exit) => new Collision2D
        {
            collider = other,
            contacts = exit ? new ContactPoint2D[0] : p.Contacts.Select(c => new ContactPoint2D { point = c.P, normal = c.N * sign, otherCollider = self }).ToArray(),
        };

        /// To the behaviours on the collider's object and, if elsewhere, on its body's object.
        static void Deliver(Collider2D c, string message, object arg)
        {
            if (!Live(c)) return;
            Engine.SendToObject(c.gameObject, message, arg);
            var body = c.Body;
            if (body != null && body.gameObject != c.gameObject) Engine.SendToObject(body.gameObject, message, arg);
        }

        #endregion
    }
}
