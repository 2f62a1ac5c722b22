/*
 * PhysicActor wraps the Rigidbody2D with custom gravity, timed forces, smoothed rendering and
 * estimates of collision energy and pressure that feed DestructionManager damage. Each FixedUpdate
 * moves the current step's force and ground contact into "last" fields and clears them. The
 * collision callbacks that follow in the same physics step fill the ground contact again. As a
 * result, collision maths always reads the ground state from the step before. Update places an
 * optional Interpolated transform between the two newest fixed poses. ApplyForce queues forces
 * that EnergyEmitter drains each step until their energy is used up.
 */
using System.Collections.Generic;
using LanteVio.Math;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public abstract class PhysicActor : Actor
{
    /// <summary>
    /// Collision energy must exceed this before a collision sound plays.
    /// </summary>
    private const float CollisionSoundThreshold = 0.01f;

    /// <summary>
    /// A normal approach speed below this counts as zero collision energy.
    /// </summary>
    private const float MinCollisionDamageVelocity = 0.01f;

    public bool Penetrable = false;

    public float RayPenetration = 0.95f;

    [SerializeField]
    protected float DamageAbsorption = 1.0f;

    public float CollisionDamage = 1.0f;

    /// <summary>
    /// A negative value turns off collision energy and damage processing for this actor completely.
    /// </summary>
    public float CollisionDamageThreshold = -1.0f;

    [SerializeField]
    protected Vector2 CenterOfMass = Vector2.zero;

    public Transform Interpolated = null;

    public Color HitColor = Color.black;

    public SoundSet CrushedSounds;

    public SoundSet SharpHitSounds;

    public SoundSet BluntHitSounds;

    public SoundSet ShotHitSounds;

    public SoundSet CollisionSounds;

    /// <summary>
    /// Sound volume is energy times this; an energy of 10 gives a volume of 0.5.
    /// </summary>
    public float CollisionEnergyToVolume = 0.05f;

    [SerializeField]
    protected float FixedAlignToGravitySpeed = 1.0f;

    /// <summary>
    /// The layer that was in use before IgnoreOverlap moved the object to the ignore layer; it is
    /// restored when IgnoreOverlap is turned off.
    /// </summary>
    private int _lastOverlapLayer = -1;

    private int _wateredCount = 0;

    private Vector2 _lastVelocity = Vector2.zero;

    private float _lastAngularVelocityDeg = 0.0f;

    //interpolation
    private Vector2 _fixedPosition1 = Vector2.zero;

    private Vector2 _fixedPosition2 = Vector2.zero;

    private float _fixedAngle1 = 0.0f;

    private float _fixedAngle2 = 0.0f;

    #region Restorable State

    [Restore(1)]
    private Vector2 _lastForce = Vector2.zero;

    [Restore(1)]
    private Vector2 _force = Vector2.zero;

    [Restore(1)]
    private Vector2 _lastGroundPoint = Vector2.zero;

    /// <summary>
    /// Vector2.zero here means no contact with static geometry in this step; the collision code
    /// tests for that value.
    /// </summary>
    [Restore(1)]
    private Vector2 _groundPoint = Vector2.zero;

    [Restore(1)]
    private Vector2 _lastGroundNormal = Vector2.zero;

    [Restore(1)]
    private Vector2 _groundNormal = Vector2.zero;

    #endregion

    //forces
    private readonly List<Force> _activeForces = new List<Force>();

    #region  Derived Properties

    protected Vector2 Up
    {
        get { return transform.up; }
    }

    protected Vector2 Right
    {
        get { return transform.right; }
    }

    public override Transform EffectAnchor
    {
        // Effects attach to the smoothed transform when one is set, so they do not jitter at the
        // physics rate.
        get { return Interpolated ? Interpolated : transform; }
    }

    [Restore]
    public virtual int WateredCount
    {
        get { return _wateredCount; }
        set
        {
            // Equal values return early, so the audio emitter is only touched when the count
            // actually changes.
            if (_wateredCount == value)
            {
                return;
            }

            _wateredCount = value;

            if (AudioEmitter)
            {
                // Any positive count marks the audio as underwater.
                AudioEmitter.Underwater = _wateredCount > 0;
            }
        }
    }

    public Rect OverlapBounds
    {
        get;
        private set;
    }

    protected Rigidbody2D Rigidbody2D
    {
        get;
        private set;
    }

    protected DestructionManager DestructionManager
    {
        get;
        private set;
    }

    public float Mass
    {
        get { return Rigidbody2D.mass; }
    }

    public Vector2 Acceleration
    {
        get;
        private set;
    }

    public Vector2 Velocity
    {
        get { return Rigidbody2D.velocity; }
    }

    public Vector2 LastVelocity
    {
        get { return _lastVelocity; }
    }

    public float AngularVelocityDeg
    {
        get { return (Rigidbody2D.angularVelocity); }
    }

    public float AngularVelocityRad
    {
        get { return (Mathf.Deg2Rad * Rigidbody2D.angularVelocity); }
    }

    public Vector2 LastForce
    {
        get { return _lastForce; }
    }

    public Vector2 WorldCenterOfMass
    {
        get
        {
            if (Rigidbody2D.isKinematic)
            {
                Debug.LogWarning("Kinematic rigidbody has no center of mass.");
            }

            return Rigidbody2D.worldCenterOfMass;
        }
    }

    public virtual int OverlapLayer
    {
        get { return gameObject.layer; }

        set { gameObject.layer = value; }
    }

    public virtual int RaycastLayer
    {
        get { return OverlapLayer; }
        set { OverlapLayer = value; }
    }

    public virtual bool IgnoreOverlap
    {
        get { return OverlapLayer == PhysicManager.IgnoreRaycastLayer; }

        set
        {
            if (value == true)
            {
                if (OverlapLayer != PhysicManager.IgnoreRaycastLayer)
                {
                    // The current layer is saved only when the object is not already on the ignore
                    // layer, so a second call cannot overwrite the saved layer with the ignore
                    // layer.
                    _lastOverlapLayer = OverlapLayer;
                    OverlapLayer = PhysicManager.IgnoreRaycastLayer;
                }
            }
            else if (OverlapLayer == PhysicManager.IgnoreRaycastLayer)
            {
                OverlapLayer = _lastOverlapLayer;
            }
        }
    }

    public virtual bool IgnoreRaycast
    {
        get { return IgnoreOverlap; }

        set { IgnoreOverlap = value; }
    }

    protected Vector2 InterpPosition
    {
        get
        {
            // The fraction of the current fixed step that has passed. For example, with
            // fixedDeltaTime 0.02, fixedTime 1.00 and time 1.01 it is 0.5, halfway between the two
            // poses. Lerp clamps it to the range 0 to 1.
            float deltaPhi = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
            return Vector2.Lerp(_fixedPosition1, _fixedPosition2, deltaPhi);
        }
    }

    protected float InterpRotation
    {
        get
        {
            float deltaPhi = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
            return Mathf.LerpAngle(_fixedAngle1, _fixedAngle2, deltaPhi);
        }
    }

    #endregion

    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();

        Rigidbody2D = GetComponent<Rigidbody2D>();
        Rigidbody2D.centerOfMass = CenterOfMass;

        DestructionManager = LanteVio.Singleton<DestructionManager>.Find();

        // The bounds are computed once on Awake; later changes to the colliders do not update
        // them.
        OverlapBounds = PhysicManager.CalcOverlapBounds(this);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Both poses are reset to the current transform on enable, so a reused object does not
        // blend from where it was before.
        ResetInterpolation();
    }

    protected void ResetInterpolation()
    {
        _fixedPosition1 = _fixedPosition2 = (Vector2)transform.position;
        _fixedAngle1 = _fixedAngle2 = transform.rotation.eulerAngles.z;

        _lastVelocity = Rigidbody2D.velocity;
        _lastAngularVelocityDeg = Rigidbody2D.angularVelocity;

        Acceleration = Vector2.zero;

        UpdateInterpolated();
    }

    public void AddForce(Vector2 force)
    {
        Rigidbody2D.AddForce(force);

        // Explicit forces for this step are summed here. FixedUpdate moves the sum into
        // _lastForce, and CalcPressure uses it.
        _force += force;
    }

    public virtual float CalcDamage(Collider2D hitCollider, float damage)
    {
        // Example: with an absorption of 0.5, 10 incoming damage becomes 5.
        return DamageAbsorption * damage;
    }

    protected override void Update()
    {
        base.Update();
        UpdateInterpolated();
    }

    protected void UpdateInterpolated()
    {
        if (!Interpolated)
        {
            return;
        }

        // Only x and y are smoothed; the existing z is kept for sorting.
        Interpolated.position = new Vector3(InterpPosition.x, InterpPosition.y, Interpolated.position.z);
        Interpolated.rotation = Quaternion.Euler(0.0f, 0.0f, InterpRotation);
    }

    protected virtual void FixedUpdate()
    {
        if (Rigidbody2D.freezeRotation == true && PhysicManager.IsCustomGravity == true)
        {
            // Bodies with frozen rotation are turned toward the local gravity up by at most
            // FixedAlignToGravitySpeed × fixedDeltaTime radians per step.
            transform.rotation = Quaternion.LookRotation(Vector3.forward,
                Vector3.RotateTowards(transform.up, PhysicManager.GetGravityUp(Position),
                    FixedAlignToGravitySpeed * Time.fixedDeltaTime, 0.0f));
        }

        // The acceleration is estimated from the change in velocity since the previous fixed step.
        Acceleration = (Rigidbody2D.velocity - _lastVelocity) / Time.fixedDeltaTime;

        _lastVelocity = Rigidbody2D.velocity;
        _lastAngularVelocityDeg = Rigidbody2D.angularVelocity;

        _fixedPosition1 = _fixedPosition2;
        _fixedPosition2 = (Vector2)transform.position;

        _fixedAngle1 = _fixedAngle2;
        _fixedAngle2 = transform.rotation.eulerAngles.z;

        // These snapshots must be taken before the clear below. Collisions in the coming physics
        // step then read the previous step's values and write fresh ones.
        _lastForce = _force;
        _lastGroundPoint = _groundPoint;
        _lastGroundNormal = _groundNormal;

        _force = Vector2.zero;
        _groundPoint = Vector2.zero;
        _groundNormal = Vector2.zero;

        // Kinematic bodies get no gravity and no queued forces, but the queued forces stay in the
        // list.
        if (Rigidbody2D.isKinematic == true)
        {
            return;
        }

        if (PhysicManager.IsCustomGravity == true)
        {
            // Custom gravity gives an acceleration, so it is multiplied by mass to turn it into a
            // force.
            Rigidbody2D.AddForce(PhysicManager.GetGravity(WorldCenterOfMass) * Rigidbody2D.mass);
        }

        if (_activeForces.Count != 0)
        {
            // The index only advances when a force is kept, so removing one does not skip the
            // force after it.
            for (int i = 0; i < _activeForces.Count;)
            {
                Force force = _activeForces[i];

                float factor = force.EnergyEmitter.GetEnergy(Time.fixedDeltaTime);

                if (factor > 0.0f)
                {
                    // The stored point is in local space, so a force keeps acting on the same spot
                    // of the body as it rotates.
                    Rigidbody2D.AddForceAtPosition(force.Direction * factor, transform.TransformPoint(force.Point));
                    i++;
                }
                else
                {
                    _activeForces.RemoveAt(i);
                }
            }
        }
    }

    public void ApplyForce(Vector2 direction, float energy, float duration,
        EnergyEmitter.EmitMode mode = EnergyEmitter.EmitMode.Linear)
    {
        ApplyForce(Rigidbody2D.worldCenterOfMass, direction, energy, duration, mode);
    }

    public void ApplyForce(Vector2 point, Vector2 direction, float energy, float duration,
        EnergyEmitter.EmitMode mode = EnergyEmitter.EmitMode.Linear)
    {
        // Forces are refused for dead actors; a warning is logged and nothing is queued.
        if (IsAlive == false)
        {
            Debug.LogWarning("Cannot add force to dead");
            return;
        }

        var emitter = new EnergyEmitter(energy, duration, mode);

        // An emitter that reports itself invalid is dropped without being queued.
        if (emitter.IsValid == false)
        {
            return;
        }

        _activeForces.Add(new Force
            {
                Point = transform.InverseTransformPoint(point),
                Direction = direction,
                EnergyEmitter = emitter
            });
    }

    protected void SyncInterpolation(PhysicActor other)
    {
        // This copies the other actor's pose history, shifted by the current offset and angle
        // difference between the two. Both actors then render in lockstep without relative jitter.
        Vector2 offset = other.transform.position - transform.position;
        _fixedPosition1 = other._fixedPosition1 - offset;
        _fixedPosition2 = other._fixedPosition2 - offset;

        float relativeAngle = Mathf.DeltaAngle(transform.rotation.eulerAngles.z, other.transform.rotation.eulerAngles.z);
        _fixedAngle1 = Mathf.DeltaAngle(relativeAngle, other._fixedAngle1);
        _fixedAngle2 = Mathf.DeltaAngle(relativeAngle, other._fixedAngle2);
    }

    public virtual void OnCrush(PhysicActor otherActor, Vector2 collisionPoint, float damage)
    {
        ApplyDamage(damage);

        // The crushed sound plays when the actor is dead after the damage and a valid sound set
        // exists.
        if (IsAlive == false && CrushedSounds.IsValid == true)
        {
            AudioEmitter.PlayRandom(CrushedSounds);
        }
    }

    public virtual void OnHit(HitActorEffect hitActorEffect, float damage)
    {
        ApplyDamage(damage);
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        if (IsAlive == false)
        {
            return;
        }

        ProcessCollision(collision, false);
    }

    protected virtual void OnCollisionStay2D(Collision2D collision)
    {
        if (IsAlive == false)
        {
            return;
        }

        ProcessCollision(collision, true);
    }

    private void ProcessCollision(Collision2D collision, bool collisionStay)
    {
        // A collider with no actor is treated as static ground, and its contact is recorded as the
        // ground point.
        var otherActor = PhysicManager.GetActor(collision.collider);

        Vector2 collisionPoint;
        Vector2 collisionNormal;
        PhysicManager.CalcCollisionPoint(collision, out collisionPoint, out collisionNormal);

        if (!otherActor)
        {
            _groundPoint = collisionPoint;
            _groundNormal = collisionNormal;
        }

        if (CollisionDamageThreshold >= 0.0f)
        {
            CalcCollisionForce(collisionPoint, collisionNormal, otherActor, collisionStay);
        }
    }

    private void CalcCollisionForce(Vector2 collisionPoint, Vector2 collisionNormal, PhysicActor otherActor,
        bool collisionStay)
    {
        float energy = 0.0f;
        float pressure = 0.0f;

        if (collisionStay == false)
        {
            Vector2 relativeVelocity;

            if (otherActor)
            {
                // This uses the velocities saved at the start of the step rather than the body's
                // current ones, and takes the difference between the two actors' motion.
                relativeVelocity = CalcVelocityAtPoint(
                    _lastVelocity - otherActor._lastVelocity,
                    _lastAngularVelocityDeg - otherActor._lastAngularVelocityDeg,
                    collisionPoint);
            }
            else
            {
                relativeVelocity = CalcVelocityAtPoint(_lastVelocity, _lastAngularVelocityDeg, collisionPoint);
            }

            energy = CalcCollisionEnergy(otherActor, collisionPoint, collisionNormal, relativeVelocity);
        }
        else if (otherActor && _lastGroundPoint != Vector2.zero)
        {
            pressure = CalcPressure(otherActor, collisionPoint, collisionNormal);
        }

        if (energy > CollisionSoundThreshold)
        {
            PlayCollisionSound(otherActor, energy);
        }

        // It is called for every contact event, even when both energy and pressure are zero.
        DestructionManager.ApplyCollisionDamage(this, otherActor, collisionPoint, energy, pressure);
    }

    private void PlayCollisionSound(PhysicActor otherActor, float energy)
    {
        if (CollisionSounds.IsValid == false)
        {
            return;
        }

        if (otherActor && otherActor.CollisionSounds.IsValid == true &&
            otherActor.CollisionSounds.IsSameKind(CollisionSounds) == true)
        {
            // When both sets are of the same kind, the other's set is marked as played while only
            // this actor plays its sound.
            otherActor.CollisionSounds.TriggerPlayed();
        }

        AudioEmitter.PlayRandom(CollisionSounds, CollisionEnergyToVolume * energy);
    }

    private float CalcCollisionEnergy(PhysicActor otherActor, Vector2 collisionPoint, Vector2 collisionNormal,
        Vector2 relativeVelocity)
    {
        float normalVelocity = Vector2.Dot(relativeVelocity, -collisionNormal);

        // Contacts that are not closing along the normal give no energy.
        if (normalVelocity <= 0.0f)
        {
            return 0.0f;
        }

        // Only the normal part of the relative velocity is kept for the momentum calculation.
        relativeVelocity = -normalVelocity * collisionNormal;

        if (normalVelocity < MinCollisionDamageVelocity)
        {
            return 0.0f;
        }

        float momentum = Mathf.Abs(CalcCollisionMomentumAtPoint(collisionPoint, relativeVelocity));

        if (otherActor)
        {
            bool thisGround = _lastGroundPoint != Vector2.zero;
            bool otherGround = otherActor._lastGroundPoint != Vector2.zero;

            float otherMomentum =
                Mathf.Abs(otherActor.CalcCollisionMomentumAtPoint(collisionPoint, -relativeVelocity));

            float thisVelocity;
            float otherVelocity;

            // Dividing the momentum by the speed gives an effective mass at the contact point,
            // which includes the rotational part.
            float thisMass = momentum / normalVelocity;
            float otherMass = otherMomentum / normalVelocity;
            float relativeSpeed = normalVelocity;

            PhysicManager.CalcCollisionVelocity(thisMass, otherMass, relativeSpeed, 0, out thisVelocity,
                out otherVelocity);

            // This is the kinetic energy passed to the other actor in a collision between the two
            // effective masses.
            float massEnergy = (0.5f * otherMass) * otherVelocity * otherVelocity;

            if (thisGround)
            {
                //otherActor is absorbing some of its energy based on the ground configuration
                float thisScale = AbsorbedEnergyScale(collisionPoint, _lastGroundPoint, -collisionNormal,
                    _lastGroundNormal);

                // With a scale of 0 this gives massEnergy. With a scale of 1 it gives the full
                // combined momentum × speed, for when this actor is braced on ground behind the
                // contact.
                return Mathf.Lerp(massEnergy, (otherMomentum + momentum) * normalVelocity, thisScale);
            }

            if (otherGround)
            {
                //this is absorbing some of its energy based on the ground configuration
                float otherScale = AbsorbedEnergyScale(collisionPoint, otherActor._lastGroundPoint,
                    collisionNormal, otherActor._lastGroundNormal);

                // This is the same blend as above, from the other side, when only the other actor
                // is braced on ground.
                return Mathf.Lerp(massEnergy, (0.5f * momentum) * normalVelocity, otherScale);
            }

            return massEnergy; // means that they are not touching the ground
        }

        // Example: against static geometry, an effective momentum of 6 at speed 3 gives 0.5 × 6 ×
        // 3 = 9.
        return 0.5f * momentum * normalVelocity; // hit against static geometry
    }

    private float AbsorbedEnergyScale(Vector2 collisionPoint, Vector2 groundPoint, Vector2 collisionNormal,
        Vector2 groundNormal)
    {
        // The result is a product of two alignments. The first says how closely the contact normal
        // follows the ground normal. The second says how directly the contact lies beyond the
        // ground point along that normal. Both must be positive, otherwise the result is 0.
        float normalDot = Vector2.Dot(collisionNormal, groundNormal);

        if (normalDot <= 0.0f)
        {
            return 0.0f;
        }

        normalDot *= Vector2.Dot((collisionPoint - groundPoint).normalized, collisionNormal);

        if (normalDot <= 0.0f)
        {
            return 0.0f;
        }

        return normalDot;
    }

    private float CalcPressure(PhysicActor otherActor, Vector2 collisionPoint, Vector2 collisionNormal)
    {
        //take the direction of gravity with the last applied in account
        Vector2 gravity = PhysicManager.GetGravity(WorldCenterOfMass) + _lastForce / Rigidbody2D.mass;
        float gravityMagnitude = gravity.magnitude;

        if (Mathf.Approximately(gravityMagnitude, 0.0f) == true)
        {
            return (0.0f);
        }

        Vector2 direction = gravity / gravityMagnitude;

        //check if it is heading towards the ground that we are on
        float align = Vector2.Dot((_lastGroundPoint - collisionPoint).normalized, direction);

        if (align <= 0.0f)
        {
            return (0.0f);
        }

        //calculate the normal force
        Vector2 force = -align * Vector2.Dot(gravity, -collisionNormal) * collisionNormal;

        //check if the normal force is counteracted by the ground's normal
        float forceDot = Vector2.Dot(force, -_lastGroundNormal);

        if (forceDot <= 0.0f)
        {
            return (0.0f);
        }

        float rel = Mathf.Abs(otherActor.CalcCollisionMomentumAtPoint(collisionPoint, direction));

        // The ground-backed push is multiplied by the other actor's effective momentum along the
        // pull direction.
        return forceDot * rel;
    }

    protected float CalcCollisionMomentumAtPoint(Vector2 point, Vector2 relativeVelocity)
    {
        //do all calculations with unit vectors
        Vector2 velocityUnitizer = relativeVelocity;

        float relativeSpeed = velocityUnitizer.magnitude;

        if (Mathf.Approximately(relativeSpeed, 0.0f) == true)
        {
            return (0.0f);
        }

        //do all calculations with unit vectors
        velocityUnitizer /= relativeSpeed;

        // With frozen rotation, the result is plain linear momentum, mass × speed.
        if (Rigidbody2D.freezeRotation == true)
        {
            return (Rigidbody2D.mass * relativeSpeed);
        }

        Vector2 protrusion = point - Rigidbody2D.worldCenterOfMass;

        float protrusionLength = protrusion.magnitude;

        //hit pixel directly in the center of mass
        if (Mathf.Approximately(protrusionLength, 0.0f) == true)
        {
            return (Rigidbody2D.mass * relativeSpeed);
        }

        //do all calculations with unit vectors
        protrusion /= protrusionLength;

        //axis towards the center
        float radial = Vector2.Dot(velocityUnitizer, protrusion);

        // The part of the velocity pointing along the centre-of-mass radius carries linear
        // momentum.
        float momentum = radial * relativeSpeed * Rigidbody2D.mass;

        //axis perpendicular to the center
        Vector2 tangential = -protrusion.Perpendicular();

        float tangentialDot = Vector2.Dot(velocityUnitizer, tangential);

        float tangentialVelocity = tangentialDot * relativeSpeed;

        float angularVelocity = tangentialVelocity / protrusionLength;

        // The angular term always adds in the direction of the radial part. Mathf.Sign returns 1
        // for zero, so a purely tangential hit counts as positive.
        momentum += Mathf.Sign(momentum) * Mathf.Abs(angularVelocity * Rigidbody2D.inertia);

        return momentum;
    }

    protected Vector2 CalcVelocityAtPoint(Vector2 linearVelocity, float angularVelocityDeg, Vector2 point)
    {
        Vector2 relative = point - Rigidbody2D.worldCenterOfMass;

        float len = relative.magnitude;

        if (Mathf.Approximately(len, 0.0f) == true)
        {
            return linearVelocity;
        }

        //angular velocity and peripheral velocity are in rotation space, so they are compatible
        //unit vectors must be used, because angular velocity is in radians
        relative /= len;

        // The tangential speed ω·r is added along the perpendicular of the radius. Example: 90
        // deg/s at a distance of 2 adds about 1.571 × 2 ≈ 3.14.
        return linearVelocity + Mathf.Deg2Rad * angularVelocityDeg * len * relative.Perpendicular();
    }

    protected void ClearActiveForces()
    {
        _activeForces.Clear();
    }

    public bool ProjectOnGround(float range, out Vector2 point)
    {
        AlignToGravityDirection();

        Vector2 localBoxCenter = transform.TransformVector(OverlapBounds.center);

        Vector2 from = Position + localBoxCenter;

        // Overlap is turned off during the box cast so it does not hit this actor's own colliders.
        // The previous setting is restored afterward.
        bool ignoreOverlap = IgnoreOverlap;
        IgnoreOverlap = true;

        bool success = PhysicManager.BoxCastOnGround(from, OverlapBounds.size, transform.eulerAngles.z,
            -transform.up, range, out point);

        IgnoreOverlap = ignoreOverlap;

        // The cast hits at the box centre, so the offset is removed to give where Position should
        // land.
        point -= localBoxCenter;

        return (success);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Queued forces are dropped on disable, so a re-enabled object starts with none.
        ClearActiveForces();
    }

    protected virtual void OnDrawGizmos()
    {
        if (!Rigidbody2D)
        {
            return;
        }

        //C = area * density = pow(radius, 2) * PI * density
        float gizmoSize = Mathf.Sqrt(Rigidbody2D.mass / Mathf.PI) * 0.05f;

        Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.5f);
        Gizmos.DrawSphere(Rigidbody2D.worldCenterOfMass, gizmoSize);

        if (OverlapBounds.size == Vector2.zero)
        {
            return;
        }

        GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = new Color(0.0f, 0.0f, 1.0f, 0.5f);

        GizmosExt.DrawPolygon(new Polygon(new[]
        {
            (Vector2)transform.TransformPoint(new Vector3(OverlapBounds.xMin, OverlapBounds.yMin)),
            (Vector2)transform.TransformPoint(new Vector3(OverlapBounds.xMin, OverlapBounds.yMax)),
            (Vector2)transform.TransformPoint(new Vector3(OverlapBounds.xMax, OverlapBounds.yMax)),
            (Vector2)transform.TransformPoint(new Vector3(OverlapBounds.xMax, OverlapBounds.yMin))
        }));
    }

    /// <summary>
    /// Direction is scaled each step by the energy its emitter gives out; Point is stored in the
    /// actor's local space.
    /// </summary>
    private struct Force
    {
        public Vector2 Direction;

        public EnergyEmitter EnergyEmitter;

        public Vector2 Point;
    }

    #endregion
}
