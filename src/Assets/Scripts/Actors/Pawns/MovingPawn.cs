/*
 * Moves a ragdoll pawn with forces on its 2D rigidbody: walking and braking on ground, flying or
 * swimming when unsupported, and a jump made of two energy bursts. Update runs ProcessInput, which
 * measures speed along the ground, sets the move direction and may start a jump. FixedUpdate then
 * rebuilds ground support from the contacts that the collision callbacks gathered since the
 * previous step, picks a State, applies the push force and clears the contacts. The jump has a
 * base emitter that pushes along Up and a boost emitter that pushes along a slanted JumpDirection;
 * releasing jump empties the boost emitter.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MovingPawn : RagdollPawn
{
    #region Configurables

    /// <summary>
    /// Top speed along the ground. CalcPush adds no force once the speed along MoveDirection
    /// reaches it, and ForceWalk multiplies it by WalkSpeedScale, for example 4 * 0.5 = 2.
    /// </summary>
    [SerializeField]
    protected float RunSpeed = 4.0f;
    [SerializeField]
    protected float WalkSpeedScale = 0.5f;

    /// <summary>
    /// Ground push is MoveAcceleration times |InputMove.x|. BrakeDeacceleration is used only when
    /// there is no horizontal input and no base jump energy is left.
    /// </summary>
    [SerializeField]
    protected float MoveAcceleration = 40.0f;
    [SerializeField]
    protected float BrakeDeacceleration = 20.0f;

    /// <summary>
    /// Fly and swim values apply only while unsupported with no ground contacts this step;
    /// WateredCount &gt; 0 selects the swim pair.
    /// </summary>
    [SerializeField]
    protected float FlySpeed = 1.0f;
    [SerializeField]
    protected float FlyAcceleration = 50.0f;

    [SerializeField]
    protected float SwimSpeed = 2.0f;
    [SerializeField]
    protected float SwimAcceleration = 100.0f;

    /// <summary>
    /// Degrees that the boost direction tilts per unit of horizontal input, so InputMove.x = 1
    /// gives Up rotated by -45.
    /// </summary>
    [SerializeField]
    protected float JumpMaxSlope = 45.0f;
    [SerializeField]
    protected float JumpBaseEnergy = 500.0f;
    [SerializeField]
    protected float JumpBaseDuration = 0.2f;
    [SerializeField]
    protected float JumpPressBoostEnergy = 200.0f;
    [SerializeField]
    protected float JumpPressBoostDuration = 0.1f;
    /// <summary>
    /// JumpTolerance is the distance on either axis the pawn may drift from its last supported
    /// position and still start a jump after losing contact.
    /// </summary>
    [SerializeField]
    protected float JumpTolerance = 0.2f;
    /// <summary>
    /// SupportAngleLimit clamps the ground tilt in degrees. SupportTolerance is the distance within
    /// which IsSupported stays true while no contacts arrive.
    /// </summary>
    [SerializeField]
    protected float SupportAngleLimit = 30.0f;
    [SerializeField]
    protected float SupportTolerance = 0.2f;

    /// <summary>
    /// |MoveSpeed| below this counts as Idle while supported.
    /// </summary>
    [SerializeField]
    protected float IdleStateThreshold = 0.05f;

    #endregion

    #region Constants

    /// <summary>
    /// Energy above zero means an emitter is still emitting. Both are reset when a jump starts and
    /// emptied in OnEnable.
    /// </summary>
    private readonly EnergyEmitter _jumpBaseEmiter = new EnergyEmitter();
    private readonly EnergyEmitter _jumpPressBoostEmiter = new EnergyEmitter();

    // Because this could be affected by multiple contacts, keep a list and reset after every fixed update.
    private readonly List<Vector2> _groundContacts = new List<Vector2>();

    #endregion

    #region Variables

    /// <summary>
    /// Only contacts on this collider count as ground, and its radius sets the pivot used for the
    /// support geometry.
    /// </summary>
    [SerializeField]
    protected CircleCollider2D GroundCollider;

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    private bool _isJumping;
    /// <summary>
    /// A jump may start only while this is true. It is set on ground contact and outlives a short
    /// loss of contact until JumpTolerance is exceeded.
    /// </summary>
    [RestorableObject.Restore(RestoreCategory.Realtime)]
    private bool _jumpSupported;
    /// <summary>
    /// Holds the base emitter's Energy right after Reset plus every boost delta emitted since.
    /// JumpStrength reads it.
    /// </summary>
    [RestorableObject.Restore(RestoreCategory.Realtime)]
    private float _jumpEnergyAcumulator;

    /// <summary>
    /// Not restorable; OnEnable sets it back to the current Position.
    /// </summary>
    private Vector2 _lastSupportedPosition;

    /// <summary>
    /// Acceleration from the previous fixed step, needed to derive AccelerationDelta.
    /// </summary>
    [RestorableObject.Restore(RestoreCategory.Realtime)]
    private Vector2 _lastAcceleration;

    #endregion

    #region Properties

    protected bool ForceWalk
    {
        // True only in alt mode when the current weapon asks for walking.
        get { return AltMode && Inventory.CurrentWeapon && Inventory.CurrentWeapon.AltForceWalk; }
    }

    protected float DesiredSpeed
    {
        get { return ForceWalk ? RunSpeed * WalkSpeedScale : RunSpeed; }
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public State MoveState
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    protected Vector2 SupportPoint
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    protected Quaternion SupportRotation
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    protected bool IsSupported
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    protected Vector2 PushVector
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    protected Vector2 MoveDirection
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    protected float MoveSpeed
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    protected Vector2 JumpDirection
    {
        get;
        private set;
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public float LastJumpEnergy
    {
        get;
        private set;
    }

    public float JumpStrength
    {
        // Share of the maximum jump energy gathered so far, and 0 when not jumping. For example,
        // 600 / (500 + 200) gives about 0.86.
        get { return _isJumping ? _jumpEnergyAcumulator / (JumpBaseEnergy + JumpPressBoostEnergy) : 0.0f; }
    }

    [RestorableObject.Restore(RestoreCategory.Realtime)]
    public Vector2 AccelerationDelta
    {
        get;
        private set;
    }

    #endregion

    #region Engine Events

    protected override void Awake()
    {
        base.Awake();

        // Physics must not tip the body over; tilt on slopes is only computed as SupportRotation.
        Rigidbody2D.freezeRotation = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Clears state left from before the pawn was disabled so that support and jumps start
        // fresh.
        _lastSupportedPosition = Position;
        _jumpBaseEmiter.Empty();
        _jumpPressBoostEmiter.Empty();
        _groundContacts.Clear();
    }

    protected override void Update()
    {
        base.Update();

        ProcessInput();
    }

    private void ProcessInput()
    {
        // Speed is measured along the ground tangent times the facing Direction, before the sign
        // of the input flips MoveDirection. Mathf.Sign(0) is 1, so zero input points MoveDirection
        // right.
        MoveDirection = SupportRotation * Right;
        MoveSpeed = Vector2.Dot(Rigidbody2D.velocity, MoveDirection*Direction);
        MoveDirection *= Mathf.Sign(InputMove.x);

        // Support is dropped at once, and CalcSupport ignores contacts while base energy remains,
        // so the jump cannot be cancelled by the ground it leaves from.
        if (_jumpSupported && InputJumpDown && !_isJumping)
        {
            _jumpSupported = false;
            IsSupported = false;
            _isJumping = true;

            // Tilts the boost toward the input side. For example, InputMove.x = -1 rotates Up by
            // +45 degrees, toward the left.
            JumpDirection = Quaternion.Euler(0.0f, 0.0f, -JumpMaxSlope * InputMove.x) * Up;
            _jumpBaseEmiter.Reset(JumpBaseEnergy, JumpBaseDuration, EnergyEmitter.EmitMode.Linear);
            _jumpPressBoostEmiter.Reset(JumpPressBoostEnergy, JumpPressBoostDuration, EnergyEmitter.EmitMode.Linear);
            _jumpEnergyAcumulator = _jumpBaseEmiter.Energy;
        }

        // Force cancel jump
        if (_isJumping && InputJumpUp)
            _jumpPressBoostEmiter.Empty();
    }

    /// <summary>
    /// Jump wins over all other states. Unsupported in water is Swim, and unsupported in air falls
    /// back to Idle.
    /// </summary>
    private void UpdateState()
    {
        if (_isJumping)
            MoveState = State.Jump;
        else if (!IsSupported)
            MoveState = WateredCount > 0 ? State.Swim : State.Idle;
        else
            MoveState = Mathf.Abs(MoveSpeed) < IdleStateThreshold ? State.Idle : State.Walk;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Rate of change of Acceleration per second. For example, a change from 0 to 10 over a
        // 0.02 s step gives 500.
        AccelerationDelta = (Acceleration - _lastAcceleration) / Time.fixedDeltaTime;
        _lastAcceleration = Acceleration;

        // A jump ends when support returns or the pawn touches water. Support cannot return until
        // base emission is done, so the jump lasts at least JumpBaseDuration in air.
        if (_isJumping)
        {
            if (IsSupported || WateredCount > 0)
                _isJumping = false;
        }

        // Support must be computed before the state and the forces, which both read it. Contacts
        // are cleared last because the collision callbacks refill them for the next step.
        CalcSupport();
        UpdateState();

        ProcessMotion();

        // Clear contacts after each frame
        _groundContacts.Clear();
    }

    /// <summary>
    /// Three outcomes: contacts give fresh support, small drift from the last support point keeps
    /// the old values, and anything else drops support.
    /// </summary>
    private void CalcSupport()
    {
        // Disable supports while emiting energy.
        if (_jumpBaseEmiter.Energy > 0.0f)
            return;

        Vector2 touchPos;

        if (GetAvgGroundTouchPos(out touchPos))
        {
            IsSupported = true;
            _jumpSupported = true;

            // Calculate the normalized direction of Up vector.
            Vector2 deltaPos = Up * GroundCollider.radius;
            // Direction from the point one collider radius above Position toward the averaged
            // contact. A contact straight below gives 0 degrees.
            Vector2 upDir = (touchPos - (Position + deltaPos)).normalized;

            // Calculate the supported rotation value.
            float signedness = Mathf.Sign(Vector3.Dot(upDir, Right));
            // The angle is signed by which side of Right the contact lies on, then clamped, so
            // steep walls tilt the support by at most ±SupportAngleLimit.
            float rotDelta = Mathf.Clamp(signedness * Vector2.Angle(-Up, upDir), -SupportAngleLimit, SupportAngleLimit);

            // Calculate the supported position.
            _lastSupportedPosition = Position;
            SupportRotation = Quaternion.Euler(0.0f, 0.0f, rotDelta);
            // Rotates the offset down from that pivot by the support tilt, so the support point
            // swings along the circle as the slope changes.
            SupportPoint = (Vector2)(SupportRotation * (-deltaPos)) + _lastSupportedPosition + deltaPos;
        }
        // Detect pure movement
        else if (IsSupported && (_lastSupportedPosition - Position).magnitude < SupportTolerance)
        {
            // Nothing :D
        }
        // Susupported is true with the last support tolerance value.
        else
        {
            // Support is lost, so the ground tilt is reset and the support point follows the
            // transform.
            IsSupported = false;
            SupportRotation = Quaternion.identity;
            SupportPoint = (Vector2)transform.position;

            // Jumping should fail if the user falls from the jump platform
            if (_jumpSupported)
            {
                // Leaving the last support point by more than JumpTolerance on x or y removes the
                // jump allowance.
                if (Mathf.Abs(transform.position.y - _lastSupportedPosition.y) > JumpTolerance ||
                    Mathf.Abs(transform.position.x - _lastSupportedPosition.x) > JumpTolerance)
                {
                    _jumpSupported = false;
                }
            }
        }
    }

    private void ProcessMotion()
    {
        PushVector = Vector2.zero;

        // NOTE: negative input favorizes left, NOT zero input
        bool isInput = !Mathf.Approximately(InputMove.x, 0.0f);
        // True while base jump energy remains, which also blocks braking so it does not fight the
        // jump.
        bool isJump = _jumpBaseEmiter.Energy > 0.0f;

        // Calculate push vector
        if (IsSupported)
        {
            // On ground, input pushes along the tilted MoveDirection; with no input and no jump
            // the pawn brakes along the ground tangent.
            if (isInput)
                PushVector += CalcPush(MoveDirection, Mathf.Abs(InputMove.x) * MoveAcceleration,
                    DesiredSpeed);
            else if (!isJump)
            {
                bool braked;
                Vector2 brakeVector = CalcBrake(SupportRotation, BrakeDeacceleration, out braked);
                PushVector += brakeVector;
            }
        }
        else if (_groundContacts.Count == 0 && InputMove != Vector2.zero)
        {
            // Input is normalized for direction, rotated by the pawn's rotation, and its magnitude
            // scales the acceleration, so half stick gives half push.
            float moveTotal = InputMove.magnitude;

            PushVector += CalcPush(transform.rotation * InputMove/moveTotal, moveTotal * (WateredCount > 0 ? SwimAcceleration : FlyAcceleration),
                WateredCount > 0 ? SwimSpeed : FlySpeed);
        }

        // Take in account jumps
        LastJumpEnergy = 0.0f;

        // Energy deltas from the emitters are added directly as force: base along Up and boost
        // along JumpDirection.
        if (isJump)
        {
            float deltaTime = Time.fixedDeltaTime;
            
            float jumpDelta = _jumpBaseEmiter.GetEnergy(deltaTime);
            LastJumpEnergy += jumpDelta;
            PushVector += Up*jumpDelta;

            // Boost it!
            if (_jumpPressBoostEmiter.Energy > 0.0f)
            {
                float boostDelta = _jumpPressBoostEmiter.GetEnergy(deltaTime);
                LastJumpEnergy += boostDelta;
                _jumpEnergyAcumulator += boostDelta;

                PushVector += JumpDirection*boostDelta;
            }
        }

        if (PushVector != Vector2.zero)
            Rigidbody2D.AddForce(PushVector);
    }

    /// <summary>
    /// Returns the force that raises speed along moveDirection by at most acceleration/mass per
    /// step without passing maxSpeed. For example, with mass 1, step 0.02, acceleration 40 and
    /// speed 3.5 toward a max of 4, the change is 0.8, clipped to 0.5, giving a force of 25.
    /// </summary>
    private Vector2 CalcPush(Vector2 moveDirection, float acceleration, float maxSpeed)
    {
        float speed = Vector2.Dot(Rigidbody2D.velocity, moveDirection);

        if (speed > maxSpeed)
            return Vector2.zero;

        float deltaTime = Time.fixedDeltaTime;
        float unitaryChange = deltaTime*acceleration/Rigidbody2D.mass;

        if (speed + unitaryChange > maxSpeed)
            unitaryChange = maxSpeed - speed;

        float forceMagnitude = Rigidbody2D.mass*unitaryChange/deltaTime;
        return forceMagnitude * moveDirection;
    }

    /// <summary>
    /// Force opposing motion along the support tangent, limited so it never reverses the motion.
    /// shouldStop reports that the motion was already near zero or is fully cancelled this step.
    /// </summary>
    private Vector2 CalcBrake(Quaternion supportAngle, float deacceleration, out bool shouldStop)
    {
        Vector3 supportedRight = supportAngle * Right;
        float motion = Vector2.Dot(Rigidbody2D.velocity, supportAngle * Right);

        float moveMagnitude = Mathf.Abs(motion);

        // Exit early, nothing to brake
        if (Mathf.Approximately(moveMagnitude, 0.0f))
        {
            shouldStop = true;
            return Vector2.zero;
        }

        float deltaTime = Time.fixedDeltaTime;
        // Speed removed in one step. For example, 0.02 * 20 / 1 = 0.4, so a speed of 0.3 is
        // clipped to 0.3 and stops.
        float unitaryDeaccel = deltaTime * deacceleration / Rigidbody2D.mass;

        // Don't over base the motion
        if (unitaryDeaccel > moveMagnitude)
        {
            unitaryDeaccel = moveMagnitude;
            shouldStop = true;
        }
        else
            shouldStop = false;

        float brakeForce = Rigidbody2D.mass*unitaryDeaccel/deltaTime;
        return (Vector2)(-Mathf.Sign(motion) * brakeForce * supportedRight);
    }

    /// <summary>
    /// Mean of this step's ground contact points; returns false when there are none.
    /// </summary>
    private bool GetAvgGroundTouchPos(out Vector2 position)
    {
        position = Vector2.zero;

        // If no contacts, there is no ground support
        if (_groundContacts.Count == 0)
            return false;

        foreach (Vector2 grounded in _groundContacts)
            position += grounded;

        position /= _groundContacts.Count;

        return true;
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        base.OnCollisionEnter2D(collision);
        AddGroundContacts(collision);
    }

    protected override void OnCollisionStay2D(Collision2D collision)
    {
        base.OnCollisionStay2D(collision);
        AddGroundContacts(collision);
    }

    /// <summary>
    /// Adds contacts only where this pawn's GroundCollider took part, so hits on other colliders do
    /// not count as ground.
    /// </summary>
    private void AddGroundContacts(Collision2D collision)
    {
        // If not touching the ground, skip
        foreach (ContactPoint2D contact in collision.contacts)
        {
            if (contact.otherCollider != GroundCollider)
                continue;

            _groundContacts.Add(contact.point);
        }
    }

    /// <summary>
    /// Contacts are red while supported and yellow otherwise; the line shows the last push force
    /// from the support point.
    /// </summary>
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // Draw contact spheres
        Gizmos.color = IsSupported ? Color.red : Color.yellow;

        foreach (Vector2 contact in _groundContacts)
            Gizmos.DrawSphere(contact, 0.05f);

        // Draw support line
        Gizmos.DrawLine(SupportPoint, SupportPoint + PushVector);
    }

    #endregion

    #region Classes

    /// <summary>
    /// Chosen each fixed step by UpdateState.
    /// </summary>
    public enum State
    {
        Idle,
        Walk,
        Jump,
        Swim
    }

    #endregion
}
