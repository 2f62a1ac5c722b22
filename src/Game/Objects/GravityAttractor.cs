/*
 * Pulls points toward this object inside a circle of Radius, with a strength that falls linearly
 * from Force at the center to zero at the edge.
 */
using UnityEngine;

public class GravityAttractor : SceneObject
{
    #region Fields

    [SerializeField]
    protected float Force = 100;

    [SerializeField]
    protected float Radius = 20;

    #endregion

    #region Methods

    public Vector2 CalcAcceleration(Vector2 position)
    {
        var delta = (Vector2)transform.position - position;

        // This per-axis box test rejects far points before the square root is taken.
        if (Mathf.Abs(delta.x) > Radius || Mathf.Abs(delta.y) > Radius)
        {
            return Vector2.zero;
        }

        var distance = delta.magnitude;

        if (distance > Radius)
        {
            return Vector2.zero;
        }

        // Divides by the distance to normalize, then scales to Force * (1 - distance / Radius).
        // For example, Force 100, Radius 20 and distance 5 give 75 toward the center.
        delta *= Force * (1 - distance / Radius) / distance;

        return delta;
    }

    protected virtual void OnDrawGizmos()
    {
        GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = Color.blue;
        GizmosExt.DrawPolygon(PolygonFactory.Circle(transform.position, Radius, 20, false));
    }

    #endregion
}
