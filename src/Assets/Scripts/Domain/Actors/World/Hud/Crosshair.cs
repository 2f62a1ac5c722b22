/*
 * Draws the aim as a V-shaped line with its apex at the origin, plus a separate aim point object.
 * Clear hides both, and each draw call turns its own part back on.
 */
using UnityEngine;

/// <summary>
/// The aim line with its spread, and the aim point; redrawn each frame.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class Crosshair : MonoBehaviour
{
    [SerializeField] protected Transform AimPoint;

    private LineRenderer _spread;

    private void Awake()
    {
        _spread = GetComponent<LineRenderer>();
        // World space means the positions given below are world coordinates, not offsets from this
        // object.
        _spread.useWorldSpace = true;
    }

    public void Clear()
    {
        _spread.enabled = false;
        AimPoint.gameObject.SetActive(false);
    }

    public void DrawAimAndSpread(Vector2 origin, Vector2 direction, float length, float spreadAngle)
    {
        _spread.enabled = true;
        _spread.SetVertexCount(3);
        // The first point is the direction rotated by +spreadAngle and the last by -spreadAngle,
        // each scaled to length. A spread of 10 degrees opens the V to 20.
        _spread.SetPosition(0, origin + (Vector2)(Quaternion.Euler(0, 0, spreadAngle) * direction) * length);
        _spread.SetPosition(1, origin);
        _spread.SetPosition(2, origin + (Vector2)(Quaternion.Euler(0, 0, -spreadAngle) * direction) * length);
    }

    public void DrawAimPosition(Vector2 position)
    {
        AimPoint.gameObject.SetActive(true);
        // The aim point keeps its own z, so its draw order does not change.
        AimPoint.position = new Vector3(position.x, position.y, AimPoint.position.z);
    }
}
