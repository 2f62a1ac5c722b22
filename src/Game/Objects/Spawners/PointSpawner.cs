/*
 * Spawns at this object's position every time; the gizmo adds a faint line MaxGroundDist long
 * pointing against the local up axis.
 */
using UnityEngine;

public class PointSpawner : Spawner
{
    #region Methods

    public override Vector2 GetSpawnPosition()
    {
        return transform.position;
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        var color = Gizmos.color;
        color.a = 0.5f;
        Gizmos.color = color;

        Gizmos.DrawLine(transform.position, transform.position - transform.up * MaxGroundDist);
    }

    #endregion
}
