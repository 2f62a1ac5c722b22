/*
 * Builds a Curve from quadratic Bézier segments. Control points are read in consecutive triples
 * p0, p1, p2, and each triple is sampled at t = 0, 0.1, ... up to 1 using B(t) = (1 - t)²p0 + 2(1
 * - t)t·p1 + t²p2. The finished point list is then closed back to its first point.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuadraticBezierCurve
{
    private const float DeltaT = 0.1f;

    public QuadraticBezierCurve(IEnumerable<Vector3> controlPoints)
    {
        Curve = new Curve();
        Curve.AddControlRange(controlPoints);
        ConvertPointsToCurve();
    }

    public Curve Curve { get; private set; }

    private void ConvertPointsToCurve()
    {
        // The control count must be a multiple of three; otherwise reading i + 1 or i + 2 runs
        // past the end of the list.
        for (var i = 0; i < Curve.Control.Count; i += 3)
        {
            var p0 = Curve.Control[i];
            var p1 = Curve.Control[i + 1];
            var p2 = Curve.Control[i + 2];
            Debug.LogFormat("p0 = {0}, p1 = {1}, p2 = {2}", p0, p1, p2);
            AddCurvePoint(p0, p1, p2, 0f);
            for (var t = DeltaT; t < 1f; t += DeltaT)
            {
                AddCurvePoint(p0, p1, p2, t);
            }
            AddCurvePoint(p0, p1, p2, 1f);
        }

        Curve.Close();
    }

    private void AddCurvePoint(Vector2 p0, Vector2 p1, Vector2 p2, float t)
    {
        var x = CurveAt(p0.x, p1.x, p2.x, t);
        var y = CurveAt(p0.y, p1.y, p2.y, t);
        Debug.LogFormat("t = {0}, [{1}, {2}]", t, x, y);
        var v = new Vector3(x, y, 0f);
        Curve.Add(v);
    }

    private float CurveAt(float p0, float p1, float p2, float t)
    {
        // Clamping keeps t and 1 - t within [0, 1] if a step overshoots. For example, p0 = 0, p1 =
        // 1, p2 = 0 at t = 0.5 gives 0.25·0 + 0.5·1 + 0.25·0 = 0.5.
        t = Mathf.Min(t, 1f);
        var u = Mathf.Max(1f - t, 0f);
        return u * u * p0 + 2f * u * t * p1 + t * t * p2;
    }
}
