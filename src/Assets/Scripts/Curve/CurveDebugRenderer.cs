/*
 * Shows a Curve in the scene with a LineRenderer. In the editor it also draws gizmo crosses for
 * the interpolated points (green), the control points (red) and any colored debug point lists.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class CurveDebugRenderer : MonoBehaviour
{
    private Curve _curve;
    private LineRenderer _renderer;

    public Material Material;

    private void Awake()
    {
        _renderer = GetComponent<LineRenderer>();
    }

    /// <summary>
    /// Needs Awake to have cached the LineRenderer first. Positions are copied once here, so later
    /// changes to the curve reach the line only on another call, while the gizmos read the curve
    /// live.
    /// </summary>
    public void SetCurve(Curve curve, float width = 0.1f, Color? color = null)
    {
        _curve = curve;

        _renderer.SetVertexCount(_curve.Interpolated.Count);
        _renderer.SetPositions(_curve.Interpolated.ToArray());

        var c = color ?? Color.white;
        _renderer.material = Material;
        _renderer.SetColors(c, c);
        _renderer.SetWidth(width, width);
    }

    #region Debug

    private void OnDrawGizmos()
    {
        if (_curve == null)
        {
            return;
        }

        Gizmos.color = Color.green;
        foreach (var point in _curve.Interpolated)
        {
            DrawCross(point);
        }

        Gizmos.color = Color.red;
        foreach (var point in _curve.Control)
        {
            DrawCross(point);
        }

        if (_curve.Debug == null)
        {
            return;
        }

        foreach (var pair in _curve.Debug)
        {
            Gizmos.color = pair.Key;
            foreach (var point in pair.Value)
            {
                DrawCross(point);
            }
        }
    }

    /// <summary>
    /// Draws two diagonals reaching 0.25 units along each axis from the point. The Vector3
    /// arguments lose their z when converted to Vector2.
    /// </summary>
    private void DrawCross(Vector2 point)
    {
        Gizmos.DrawLine(point - new Vector2(0.25f, 0.25f), point + new Vector2(0.25f, 0.25f));
        Gizmos.DrawLine(point - new Vector2(0.25f, -0.25f), point + new Vector2(0.25f, -0.25f));
    }

    #endregion Debug
}
