using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player's camera: it follows the pawn (or what is left of it) and zooms out toward where a zooming weapon aims.
/// </summary>
[RequireComponent(typeof(Camera))]
public class SplitCamera : MonoBehaviour
{
    public enum ImageEffect
    {
        None,
        Grayscale
    }

    [SerializeField] protected float BaseSize = 7.0f;
    [SerializeField] protected float FollowDamp = 0.1f;
    [SerializeField] protected float ZoomDamp = 0.3f;
    [SerializeField] protected float ZoomToSize = 0.5f;
    [SerializeField] protected float ZoomToOffset = 0.5f;

    private readonly List<Transform> _exclusiveRenders = new List<Transform>();
    private Vector2 _velocity;
    private float _zoom;
    private float _zoomVelocity;

    public Camera Camera { get; private set; }

    public ImageEffect Effect { get; set; }

    public Vector2 Position
    {
        get { return transform.position; }
    }

    /// <summary>How much more than its base the camera shows.</summary>
    public float SizeScale
    {
        get { return Camera.orthographicSize / BaseSize; }
    }

    private void Awake()
    {
        Camera = GetComponent<Camera>();
        Camera.orthographic = true;
        Camera.orthographicSize = BaseSize;
    }

    public void ResetView(Pawn pawn)
    {
        _velocity = Vector2.zero;
        _zoom = 0;
        _zoomVelocity = 0;
        Camera.orthographicSize = BaseSize;
        MoveTo(pawn.Position);
    }

    public void FollowPawn(Pawn pawn, bool instant)
    {
        var target = pawn.Position + pawn.AimDirection * (_zoom * ZoomToOffset);
        MoveTo(instant ? target : Vector2.SmoothDamp(Position, target, ref _velocity, FollowDamp));
    }

    public void FollowTarget(PhysicActor target)
    {
        MoveTo(Vector2.SmoothDamp(Position, target.Position, ref _velocity, FollowDamp));
    }

    /// <summary>0 is no zoom.</summary>
    public void UpdateZoom(float factor)
    {
        _zoom = Mathf.SmoothDamp(_zoom, factor, ref _zoomVelocity, ZoomDamp);
        Camera.orthographicSize = BaseSize + _zoom * ZoomToSize;
    }

    /// <summary>The container is rendered by this camera only.</summary>
    public void AddExclusiveRender(Transform container)
    {
        _exclusiveRenders.Add(container);
    }

    private void MoveTo(Vector2 position)
    {
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }
}
