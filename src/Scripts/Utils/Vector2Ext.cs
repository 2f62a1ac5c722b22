using System.Collections.Generic;
using UnityEngine;

public static class Vector2Ext
{
    /// <summary>Z of the 3D cross product: positive when b turns counter-clockwise from a.</summary>
    public static float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    /// <summary>The vector turned 90 degrees counter-clockwise: (-y, x).</summary>
    public static Vector2 Perpendicular(this Vector2 v)
    {
        return new Vector2(-v.y, v.x);
    }

    /// <summary>True if p lies inside triangle abc or on its border, whatever the winding.</summary>
    public static bool InsideTriangle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
    {
        var ab = Cross(b - a, p - a);
        var bc = Cross(c - b, p - b);
        var ca = Cross(a - c, p - c);
        return (ab >= 0 && bc >= 0 && ca >= 0) || (ab <= 0 && bc <= 0 && ca <= 0);
    }

    /// <summary>Intersection of the infinite lines a1-a2 and b1-b2; false if they are parallel.</summary>
    public static bool IntersectLines(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 point)
    {
        float t, u;
        return Intersect(a1, a2, b1, b2, out point, out t, out u);
    }

    /// <summary>Intersection of the segments a0-a1 and b0-b1, end points included.</summary>
    public static bool IntersectSegments(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 point)
    {
        float t, u;
        return Intersect(a0, a1, b0, b1, out point, out t, out u) && t >= 0 && t <= 1 && u >= 0 && u <= 1;
    }

    private static bool Intersect(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 point, out float t, out float u)
    {
        var da = a1 - a0;
        var db = b1 - b0;
        var denominator = Cross(da, db);
        if (denominator == 0)
        {
            point = Vector2.zero;
            t = u = float.NaN;
            return false;
        }

        t = Cross(b0 - a0, db) / denominator;
        u = Cross(b0 - a0, da) / denominator;
        point = a0 + t * da;
        return true;
    }

    /// <summary>
    /// Equality on a grid of cell <c>precision</c>: vectors are equal when they round to the same cell,
    /// so that equality is transitive and the hash code agrees with it.
    /// </summary>
    public class Comparer : IEqualityComparer<Vector2>
    {
        private readonly float _precision;

        public Comparer(float precision)
        {
            _precision = precision;
        }

        public bool Equals(Vector2 a, Vector2 b)
        {
            return Cell(a.x) == Cell(b.x) && Cell(a.y) == Cell(b.y);
        }

        public int GetHashCode(Vector2 v)
        {
            return Cell(v.x).GetHashCode() * 397 ^ Cell(v.y).GetHashCode();
        }

        private long Cell(float value)
        {
            return (long) System.Math.Round(value / (double) _precision);
        }
    }
}
