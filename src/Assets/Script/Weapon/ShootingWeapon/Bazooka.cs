/*
 * A launching weapon that aims with a laser while the alternate fire input is down or held and the
 * weapon is Ready. Each equipped frame first runs the base update, then casts a ray along the
 * owner's aim, stores the end point in Target and draws the laser to it. In every other frame
 * Target is cleared and the laser is hidden.
 */
using RestorableObject;
using UnityEngine;

public class Bazooka : LaunchingWeapon
{
    [SerializeField]
    protected LineRenderer Laser;

    [Restore(Cycle.Journey)]
    public Vector2? Target { get; private set; }

    protected override void OnEnable()
    {
	    base.OnEnable();

        Laser.enabled = false;
    }

    protected override void UpdateEquipped()
    {
        base.UpdateEquipped();

        UpdateLaser();
    }

    private void UpdateLaser()
    {
        if ((Owner.InputFireAltDown || Owner.InputFireAltHeld) && Ready())
        {
            var lastProjectile = LastProjectile && LastProjectile.IsAlive ? LastProjectile : null;

            // IgnoreOverlap is set only around this raycast and cleared right after it, so the
            // owner and the last live projectile are excluded from this query alone.
            Owner.IgnoreOverlap = true;
            if (lastProjectile)
            {
                lastProjectile.IgnoreOverlap = true;
            }

            var hit = PhysicManager.Raycast(Owner.Origin, Owner.AimDirection, Range);

            Owner.IgnoreOverlap = false;
            if (lastProjectile)
            {
                lastProjectile.IgnoreOverlap = false;
            }

            // A miss puts the end point at full Range: with Range 20, Target lands 20 units along
            // the aim.
            if (!hit.collider)
            {
                hit.distance = Range;
            }
            Target = Owner.Origin + hit.distance * Owner.AimDirection;

            Laser.SetPosition(0, Laser.transform.position);
            // The end point keeps the laser's own z, so the line stays in the laser's drawing
            // plane.
            Laser.SetPosition(1, new Vector3(Target.Value.x, Target.Value.y, Laser.transform.position.z));
            Laser.enabled = true;
        }
        else
        {
            Target = null;
            Laser.enabled = false;
        }
    }
}
