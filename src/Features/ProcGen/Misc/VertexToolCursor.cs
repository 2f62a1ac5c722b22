/*
 * Follows the mouse with a UI Image and turns the left button into start-drag, drag and end-drag
 * events in world coordinates. Each Update moves the image to the mouse, converts the mouse to
 * world space with z set to 0, and takes the movement since the last frame. Radius is the
 * world-space size of 50 pixels, computed once in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class VertexToolCursor : MonoBehaviour
{
    public delegate void StartDragDelegate(Vector3 position);

    public delegate void EndDragDelegate();

    public delegate void DragDelegate(Vector3 position, Vector3 delta);

    public event StartDragDelegate OnStartDrag;
    public event EndDragDelegate OnEndDrag;
    public event DragDelegate OnDrag;

    /// <summary>
    /// World position from the previous frame, refreshed every Update whether or not a drag is
    /// active, so each delta covers one frame.
    /// </summary>
    private Vector3 _mouse;
    private Image _cursor;
    private bool _held;
    private Camera _camera;
    private int _pixelRadius;
    private Vector3 _radius;

    public Vector3 Radius { get { return _radius; } }

    private void Start()
    {
        _cursor = GetComponent<Image>();
        // Uses the first Camera found in the scene.
        _camera = FindObjectOfType<Camera>();
        _mouse = Vector3.zero;
        _pixelRadius = 50;
        // The difference of two screen-to-world conversions gives the world extent of a 50 × 50
        // pixel box. It is computed only once, so a later change to the camera's size is not
        // reflected.
        _radius = _camera.ScreenToWorldPoint(new Vector3(_pixelRadius, _pixelRadius, 0)) -
                  _camera.ScreenToWorldPoint(Vector3.zero);
    }

    private void Update()
    {
        _cursor.rectTransform.position = Input.mousePosition;
        _cursor.rectTransform.sizeDelta = new Vector2(_pixelRadius, _pixelRadius);

        var worldPosition = _camera.ScreenToWorldPoint(Input.mousePosition);
        worldPosition.z = 0f;

        var delta = worldPosition - _mouse;
        _mouse = worldPosition;

        // Drag fires before the button checks. On the press frame no drag event fires. On the
        // release frame one last drag fires, followed by end-drag.
        if (_held)
        {
            FireOnDrag(delta);
        }

        if (!_held && Input.GetMouseButton(0))
        {
            FireStartDrag();
        }
        else if (_held && !Input.GetMouseButton(0))
        {
            FireEndDrag();
        }
    }

    private void FireStartDrag()
    {
        _held = true;
        _cursor.color = Color.red;

        var handler = OnStartDrag;
        if (handler != null) handler(_mouse);
    }

    private void FireEndDrag()
    {
        _held = false;
        _cursor.color = Color.white;

        var handler = OnEndDrag;
        if (handler != null) handler();
    }

    protected virtual void FireOnDrag(Vector3 delta)
    {
        var handler = OnDrag;
        if (handler != null) handler(_mouse, delta);
    }
}
