/*
 * Yields spawn points on a circle of Radius around this object at a uniformly random angle, and
 * draws that circle as a gizmo.
 */
using UnityEngine;

public class AroundPlanetSpawner : Spawner
{
    #region Fields

    [SerializeField]
    protected float Radius = 100;

    #endregion

    #region Methods

    public override Vector2 GetSpawnPosition()
    {
        // Rotating (Radius, 0, 0) about Z by 0 to 360 degrees picks the point on the circle.
        return transform.position + Quaternion.Euler(0, 0, 360 * Random.value) * new Vector3(Radius, 0, 0);
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = Gizmos.color;
        GizmosExt.DrawPolygon(PolygonFactory.Circle(transform.position, Radius, 20, false));

        var color = Gizmos.color;
        color.a = 0.5f;

        GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = color;
        // The fainter inner circle has radius Radius - MaxGroundDist, showing the ground
        // projection range.
        GizmosExt.DrawPolygon(PolygonFactory.Circle(transform.position, Radius - MaxGroundDist, 20, false));
    }

    #endregion
}
