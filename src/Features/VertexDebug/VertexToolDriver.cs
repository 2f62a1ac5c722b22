using System.Collections.Generic;
using UnityEngine;

public class VertexToolDriver : MonoBehaviour
{
    private const float RadiusX = 5f;
    private const float RadiusY = 5f;

    private Curve _curve;
    private VertexToolCursor _cursor;
    private VertexToolWarp _tool;
    private CurveDebugRenderer _renderer;
    private List<Vertex> _vertices;

    /// <summary>
    /// One selected control point: its index in Control, a working copy of its position, and its
    /// distance from the press point.
    /// </summary>
    public class Vertex
    {
        public int Index;
        public Vector3 Position;
        public float Distance;
    }

    /// <summary>
    /// Builds a 5 × 5 ellipse curve and subscribes to the cursor's drag events. Vertices are
    /// selected on press, warped on each drag and released on end.
    /// </summary>
    private void Start()
    {
        _cursor = FindObjectOfType<VertexToolCursor>();
        _renderer = FindObjectOfType<CurveDebugRenderer>();
        _curve = Curve.MakeEllipse(RadiusX, RadiusY);
        _tool = new VertexToolWarp();
        _vertices = new List<Vertex>();
        _cursor.OnStartDrag += OnStartDrag;
        _cursor.OnEndDrag += OnEndDrag;
        _cursor.OnDrag += OnDrag;
    }

    private void OnDrag(Vector3 position, Vector3 delta)
    {
        // With nothing selected, a drag changes nothing and skips reinterpolation.
        if (_vertices.Count == 0)
        {
            return;
        }

        _tool.Modify(_vertices, delta);
        foreach (var vertex in _vertices)
        {
            // Only the selected indices are written back into the curve.
            _curve.Control[vertex.Index] = vertex.Position;
        }

        _curve.ReInterpolate();
    }

    private void OnEndDrag()
    {
        _vertices.Clear();
        // Drops the selection and reinterpolates the curve once more.
        _curve.ReInterpolate();
    }

    private void OnStartDrag(Vector3 position)
    {
        _vertices.Clear();

        for (int i = 0; i < _curve.Control.Count; ++i)
        {
            var vertex = _curve.Control[i];
            var distance = (position - vertex).magnitude;
            
            // Selection is a box test against the cursor's world radius on each axis. The
            // Euclidean distance is kept only to order the warp.
            if (Mathf.Abs(vertex.x - position.x) > _cursor.Radius.x ||
                 Mathf.Abs(vertex.y - position.y) > _cursor.Radius.y)
            {
                continue;
            }

            _vertices.Add(new Vertex { Distance = distance, Index = i, Position = vertex});
        }
    }

    private void Update()
    {
        _renderer.SetCurve(_curve);
    }
}
