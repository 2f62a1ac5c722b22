/*
 * Stores a curve as two point lists: control points supplied by callers, and interpolated points
 * that are either added directly or rebuilt from the controls by ReInterpolate. Adding an
 * interpolated point drops it when it approximately equals the previous one, so endpoints shared
 * between spans appear only once. MakeEllipse samples control points around an ellipse and
 * interpolates between them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Curve
{
    private readonly List<Vector3> _control;
    private readonly List<Vector3> _interpolated;

    /// <summary>
    /// Optional extra points keyed by color. CurveDebugRenderer draws each list as gizmo crosses in
    /// its color.
    /// </summary>
    public Dictionary<Color, List<Vector3>> Debug;

    public Curve(IEnumerable<Vector3> control = null)
    {
        _control = control != null ? control.ToList() : new List<Vector3>();
        _interpolated = new List<Vector3>();
    }

    /// <summary>
    /// Returns the live list, so edits change the controls, but Interpolated is not refreshed until
    /// ReInterpolate runs.
    /// </summary>
    public IList<Vector3> Control
    {
        get { return _control; }
    }

    public IList<Vector3> Interpolated
    {
        get { return _interpolated; }
    }

    public void Add(Vector3 point)
    {
        if (_interpolated.Count > 0)
        {
            var cur = _interpolated.Last();
            if (!cur.Approximately(point))
            {
                _interpolated.Add(point);
            }
        }
        else
        {
            _interpolated.Add(point);
        }
    }

    public void AddRange(IEnumerable<Vector3> points)
    {
        foreach (var point in points)
        {
            Add(point);
        }
    }

    public void AddControl(Vector3 point)
    {
        _control.Add(point);
    }

    public void AddControlRange(IEnumerable<Vector3> points)
    {
        _control.AddRange(points);
    }

    public void AddBoth(Vector3 point)
    {
        AddControl(point);
        Add(point);
    }

    /// <summary>
    /// Appends the first interpolated point to join the ends. First throws if nothing has been
    /// added yet, and the point is dropped when the last point already matches it.
    /// </summary>
    public void Close()
    {
        Add(Interpolated.First());
    }

    public void ReInterpolate(float step = 0.1f)
    {
        _interpolated.Clear();
        for (var i = 0; i < _control.Count; i++)
        {
            var start = _control[i];
            // Mod wraps the last control back to the first, so the result is always a closed loop.
            // Each span is eased with a smoothstep between its endpoints.
            var end = _control[(i + 1).Mod(_control.Count)];
            foreach (var t in MathExt.Steps01(step))
            {
                var x = MathExt.LerpSmoothStep(start.x, end.x, t);
                var y = MathExt.LerpSmoothStep(start.y, end.y, t);
                Add(new Vector3(x, y));
            }
        }
    }

    public static Curve MakeEllipse(float radiusX, float radiusY, float angleStep = 0.01f)
    {
        var curve = new Curve();

        foreach (var angle in MathExt.Steps01(angleStep))
        {
            // angle is a fraction of a full turn: 0.25 gives a = π/2 and the point (0, radiusY).
            var a = 2f * Mathf.PI * angle;
            var x = radiusX * Mathf.Cos(a);
            var y = radiusY * Mathf.Sin(a);
            var p = new Vector3(x, y);
            curve.AddControl(p);
        }

        curve.ReInterpolate();
        return curve;
    }
}
