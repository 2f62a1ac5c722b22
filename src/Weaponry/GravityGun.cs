/*
 * A hold-to-grab weapon. While the primary trigger is held, it raycasts along the aim whenever
 * nothing alive is held near the focal point, and each fixed step pulls the held PhysicActor
 * toward a focal point in front of the owner. A lightning arc trails toward the held actor or
 * toward the ray's hit point. Charging the alternate trigger throws the held actor along the aim
 * and lets it go. OnFireUp ends the alternate press, hides the arc and drops the actor. The
 * primary-fire overrides here do not call the base versions, so Fire, its cooldown stamp and auto
 * fire are not used.
 */
using UnityEngine;

public class GravityGun : SpecialWeapon
{
    [SerializeField] protected LightningArc LightningArc;

    [SerializeField] protected float CatchRange = 5.0F;
    [SerializeField] protected float FocalDistance = 1.0F;
    [SerializeField] protected float LockDistance = 1.0F;

    [SerializeField] protected float ThrowForceDuration = 0.2F;

    [SerializeField] protected float WrapperAlignDamp = 0.2F;

    [SerializeField] protected float LightningIdleDamp = 0.2F;
    [SerializeField] protected float LightningCatchedDamp = 0.1F;

    [SerializeField] protected float LightningIdleSpeed = 1.0F;
    [SerializeField] protected float LightningCatchedSpeed = 2.0F;

    [SerializeField] protected Color LightningIdleColor = Color.white;
    [SerializeField] protected Color LightningChargedColor = Color.red;

    [SerializeField] protected float LightningIdlePitch = 0.8F;
    [SerializeField] protected float LightningCatchedPitch = 1.0F;
    [SerializeField] protected float LightningChargeToPitch = 0.3F;
    [SerializeField] protected float LightningIdleVolume = 0.3F;
    [SerializeField] protected float LightningCatchedVolume = 0.5F;

    [RestorableObject.Restore(2)] private PhysicActor _catchedActor = null;
    [RestorableObject.Restore(2)] private Vector2 _hitPoint;
    [RestorableObject.Restore(2)] private Vector2 _lightningVelocity;

    [RestorableObject.Restore(2)] private float _wrapperAlignVelocity = 0.0F;

    protected Vector2 FocalPoint { get { return Owner.Origin + Owner.AimDirection * FocalDistance; } }
    public Vector2 CatchPoint { get { return Owner.Origin + Owner.AimDirection * CatchRange; } }

    /// <summary>
    /// Signed angle from the aim to the line between WeaponMain and the held actor, or CatchPoint
    /// when nothing is held. Its sign comes from which side of the aim the target lies on and is
    /// flipped by Owner.Direction; UpdateEquipped eases WeaponMain toward this angle.
    /// </summary>
    public float WrapperAngle {
        get {
            Vector2 v = (_catchedActor ? _catchedActor.WorldCenterOfMass : CatchPoint) - (Vector2)WeaponMain.transform.position;
            float sign = -Owner.Direction * Mathf.Sign(Vector2.Dot(v, Owner.AimDirection.Perpendicular()));
            return sign * Vector2.Angle(Owner.AimDirection, v);
        }
    }

    protected override void OnChargeProgress(float progress)
    {
        base.OnChargeProgress(progress);

        LightningArc.Color = Color.Lerp(LightningIdleColor, LightningChargedColor, progress);

        // With nothing alive held, the alternate press is ended at once; the base stop then runs
        // FireAlt, which does nothing without an actor.
        if (!_catchedActor || !_catchedActor.IsAlive) {
            FireAltUp();
        }
    }

    protected override void FireAlt(float time)
    {
        if (_catchedActor && _catchedActor.IsAlive) {
            // Throw force scales with charge. AccumulatedCharge runs from 0 to ChargeScale, so
            // with a scale of 2 the force is PowerAlt times 1 to 3, spread over
            // ThrowForceDuration; FireUp then lets go.
            _catchedActor.ApplyForce(Owner.AimDirection, PowerAlt * (1 + AccumulatedCharge), ThrowForceDuration, EnergyEmitter.EmitMode.Linear);
            FireUp();
        }
    }

    protected override void OnFireAltUp()
    {
        base.OnFireAltUp();
        LightningArc.Color = LightningIdleColor;
    }

    /// <summary>
    /// Left empty: grabbing is driven by OnFireDown and FixedUpdateEquipped instead.
    /// </summary>
    protected override void Fire(float time)
    {
    }

    private void ResetHitPoint()
    {
        // Puts the idle arc target back at the arc's own position and zeroes its smoothing
        // velocity, so a new press starts the arc from the gun.
        _hitPoint = (Vector2)LightningArc.transform.position;
        LightningArc.Target = _hitPoint;
        _lightningVelocity = Vector2.zero;
    }

    /// <summary>
    /// Replaces the base entirely: shows the arc and starts a looped sound on the weapon's own
    /// emitter, with no cooldown check or auto fire.
    /// </summary>
    protected override void OnFireDown()
    {
        ResetHitPoint();

        LightningArc.gameObject.SetActive(true);
        LightningArc.Color = LightningIdleColor;

        if (FireSound.Looped) {
            AudioEmitter.Play(FireSound, LightningIdleVolume, LightningIdlePitch);
        }
    }

    protected override void OnFireUp()
    {
        FireAltUp();
        ReleaseCatched();
    }

    private void ReleaseCatched()
    {
        // An active arc marks an ongoing press, so a repeated call does nothing.
        if (LightningArc.gameObject.activeSelf) {
            LightningArc.gameObject.SetActive(false);
            _catchedActor = null;

            if (FireSound.Looped) {
                AudioEmitter.Stop();
            }
        }
    }

    protected override void UpdateEquipped()
    {
        base.UpdateEquipped();

        // Drops a dead actor so the arc and angle fall back to the hit point and CatchPoint.
        if (_catchedActor && !_catchedActor.IsAlive) {
            _catchedActor = null;
        }

        // Alignment waits for Ready, so it neither fights the equip swing nor runs while charging.
        if (Ready()) {
            WeaponMain.localRotation = Quaternion.Euler(0, 0, Mathf.SmoothDampAngle(WeaponMain.localRotation.eulerAngles.z, WrapperAngle, ref _wrapperAlignVelocity, WrapperAlignDamp));
        }

        if (!LightningArc.gameObject.activeSelf) {
            return;
        }

        AudioEmitter.AudioSource.volume = _catchedActor ? LightningCatchedVolume : LightningIdleVolume;
        // Pitch rises with charge: a held pitch of 1 plus full charge times 0.3 gives 1.3.
        AudioEmitter.AudioSource.pitch = (_catchedActor ? LightningCatchedPitch : LightningIdlePitch) + ChargeProgress * LightningChargeToPitch;

        LightningArc.Speed = _catchedActor ? LightningCatchedSpeed : LightningIdleSpeed;
        // The arc target eases toward the held actor's centre of mass, or else toward the last
        // raycast hit point; with the default damps it moves faster while holding.
        LightningArc.Target = Vector2.SmoothDamp(LightningArc.Target, _catchedActor ? _catchedActor.WorldCenterOfMass : _hitPoint, ref _lightningVelocity, _catchedActor ? LightningCatchedDamp : LightningIdleDamp);
    }

    private PhysicActor CatchActor()
    {
        // IgnoreOverlap is raised only around the raycast. The hit point is written to _hitPoint
        // even when no actor is returned, and it becomes the idle arc target.
        Owner.IgnoreOverlap = true;
        PhysicActor hitActor = PhysicManager.RaycastActor(Owner.Origin, Owner.AimDirection, CatchRange, out _hitPoint, false);
        Owner.IgnoreOverlap = false;

        return hitActor;
    }

    protected override void FixedUpdateEquipped()
    {
        base.FixedUpdateEquipped();

        if (IsFirePressed) {
            // Catches again when nothing alive is held or when the held actor has drifted beyond
            // LockDistance of the focal point, which may switch to another actor.
            if (_catchedActor == null || !_catchedActor.IsAlive || (_catchedActor.WorldCenterOfMass - FocalPoint).sqrMagnitude > LockDistance * LockDistance) {
                _catchedActor = CatchActor();
            }
        }

        if (_catchedActor && _catchedActor.IsAlive) {
            float deltaTime = Time.fixedDeltaTime;
            // Aims from where the actor will be after this step at its current velocity.
            Vector2 fromPosition = _catchedActor.WorldCenterOfMass + _catchedActor.Velocity * deltaTime;
            Vector2 diff = FocalPoint - fromPosition;

            float remainDist = diff.magnitude;
            float sqrTime = deltaTime * deltaTime;

            // Pull strength grows as the actor nears the focal point. With CatchRange 5 and
            // FocalDistance 1, a distance of 2 gives proximity 0.5, and a distance of 4 or more
            // gives 0.
            float proximity = Mathf.Clamp01(1 - remainDist / (CatchRange - FocalDistance));
            // Power is the displacement this step from a force of Power times proximity, capped at
            // the remaining distance so the actor is not pushed past the focal point. With step
            // 0.02, Power 1, mass 1 and proximity 0.5, power is 0.0002, and the force below comes
            // back to 0.5.
            float power = sqrTime * Power * proximity / _catchedActor.Mass;

            if (power > remainDist) {
                power = remainDist;
            }

            Vector2 normal = diff / remainDist;
            Vector2 force = normal * (power * _catchedActor.Mass / sqrTime);

            _catchedActor.AddForce(force);
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (!Owner) {
            return;
        }

        // The white line shows the reach or the grip; the blue line shows the focal point.
        Gizmos.color = Color.white;

        if (_catchedActor) {
            Gizmos.DrawLine(Owner.Origin, _catchedActor.WorldCenterOfMass);
        } else {
            Gizmos.DrawLine(Owner.Origin, CatchPoint);
        }

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(Owner.Origin, FocalPoint);
    }
}
