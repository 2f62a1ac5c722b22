/*
 * Yields random spawn points along a segment Width long, centered on this object and running along
 * its local right axis.
 */
using UnityEngine;

public class LineSpawner : Spawner
{
    #region Fields

    [SerializeField]
    protected float Width = 100;

    #endregion

    #region Methods

    public override Vector2 GetSpawnPosition()
    {
        return transform.position + Random.Range(-Width / 2, Width / 2) * transform.right;
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        var size = Width / 2f * transform.right;
        var position = transform.position;

        Gizmos.DrawLine(position - size, position + size);

        var color = Gizmos.color;
        color.a = 0.5f;
        Gizmos.color = color;

        // The fainter second line is the spawn line shifted MaxGroundDist against the object's
        // local up axis, marking the ground projection range.
        position -= transform.up * MaxGroundDist;

        Gizmos.DrawLine(position - size, position + size);
    }

    #endregion
}
