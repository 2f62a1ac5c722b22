/*
 * BunnyBody drives the procedural look of a bunny: body flip, squash and breathing, head and hand
 * aim, spring-driven ears, feet alignment, and foot animations and sounds. Initialize must run
 * first. It caches the foot AnimationStates by MovingPawn.State name, the ears' rest angles, and
 * all child animations and sprite renderers, and it creates the hands anchor. After that, the
 * owner calls SetAlive on spawn and death and the Update methods each frame. UpdateAim has to run
 * before UpdateEars in a frame, because the ears counter-rotate by the head's latest angle change.
 */
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

public class BunnyBody : MonoBehaviour
{
    const string HandsAnchorName = "Hands Anchor";
    const string DefaultSortingLayer = "Bunny";
    const string DisabledSortingLayer = "Ragdoll";

    [SerializeField] protected Transform BodyWrapper;
    [SerializeField] protected Transform Body;
    [SerializeField] protected Transform Head;
    [SerializeField] protected Transform Ear1;
    [SerializeField] protected Transform Ear2;
    [SerializeField] protected Transform Central;
    [SerializeField] protected Transform Torso;
    [SerializeField] protected Transform HandsSlot;
    [SerializeField] protected Transform HandMain;
    [SerializeField] protected Transform HandSupport;
    [SerializeField] protected Transform Feet;
    [SerializeField] protected Animation FrontFootAni;
    [SerializeField] protected Animation BackFootAni;
    /// <summary>
    /// Ear lengths turn sideways drag into an angle in UpdateEar; a longer ear turns less for the
    /// same drag.
    /// </summary>
    [SerializeField] protected float Ear1Length;
    [SerializeField] protected float Ear2Length;
    [SerializeField] protected AudioEmitter FeetAudioEmitter;
    [SerializeField] protected Sound WalkSound;
    [SerializeField] protected Sound JumpSound;
    
    /// <summary>
    /// This is the SmoothDampAngle time for the head to catch up with the aim angle.
    /// </summary>
    [SerializeField] protected float HeadAlignDamp = 0.2f;
    
    [SerializeField] protected float EarAirDrag = 1.0f;
    [SerializeField] protected float EarMomentum = 0.1f;
    [SerializeField] protected Spring Ear1Spring = new Spring();
    [SerializeField] protected Spring Ear2Spring = new Spring();
    
    [SerializeField] protected float FeetRadius = 1;
    [SerializeField] protected float FeetAlignDamp = 0.15f;
    [SerializeField] protected float FeetRecoverDamp = 0.5f;
    [SerializeField] protected float FeetWalkAniSpeed = 1;
    [SerializeField] protected float FeetJumpAniSpeed = 1;
    [SerializeField] protected float FeetSwimAniSpeed = 1;
    [SerializeField] protected float FeetSwimMinAniSpeed = 0.1f;
    [SerializeField] protected float FeetAniBlendTime = 0.1f;

    /// <summary>
    /// Breathing is a sine of BreadthSpeed times time, with amplitude BreadthScale; BreadthHtoV
    /// scales how much of it reaches Body height compared with Torso width.
    /// </summary>
    [SerializeField] protected float BreadthSpeed = 4;
    [SerializeField] protected float BreadthScale = 0.05f;
    [SerializeField] protected float BreadthHtoV = 0.5f;
    [SerializeField] protected Spring VerticalSqueze = new Spring();

    [SerializeField] protected float WalkSpeedToVolume = 0.5f;
    [SerializeField] protected float WalkSpeedToPitch = 1;
    [SerializeField] protected float JumpEnergyToPitch = 1.5f;

    private int _direction;
    public int Direction
    {
        get { return _direction; }
        set
        {
            // Skipping an unchanged value avoids rewriting the scale every frame.
            if (_direction == value)
            {
                return;
            }

            _direction = value;
            // Direction is used as a sign: 1 gives x scale -1 and -1 gives 1, mirroring everything
            // under BodyWrapper.
            BodyWrapper.localScale = new Vector3(-_direction, 1, 1);
        }
    }

    private Transform _handsAnchor;
    private Transform _handMainAnchor;
    private Transform _handSupportAnchor;

    private float _headVelocity;
    private float _headAngle;
    private float _lastHeadAngle;
    private float _deltaHeadAngle;

    private float _ear1Angle;
    private float _ear2Angle;

    private float _feetVelocity;
    private float _feetAngle;
    private Vector2 _feetRotationPoint;

    private float _breadthPhase;

    private MovingPawn.State _currentState;
    private AnimationState _frontWalk;
    private AnimationState _backWalk;
    private AnimationState _frontJump;
    private AnimationState _backJump;
    private AnimationState _frontSwim;
    private AnimationState _backSwim;

    private Animation[] _animations;
    private SpriteRenderer[] _spriteRenderers;

    public void Initialize()
    {
        // Random.value lies in [0, 1], so each instance gets a breathing phase in [0, π] and
        // breathes out of step with the others.
        _breadthPhase = UnityEngine.Random.value * Mathf.PI;
        // The feet pivot about a point FeetRadius above their local origin; UpdateFeetAlignment
        // rotates around it.
        _feetRotationPoint = FeetRadius * Vector2.up;

        // The foot Animation components must hold clips named exactly after the Walk, Jump and
        // Swim state values.
        _frontWalk = FrontFootAni[MovingPawn.State.Walk.ToString()];
        _backWalk = BackFootAni[MovingPawn.State.Walk.ToString()];
        _frontJump = FrontFootAni[MovingPawn.State.Jump.ToString()];
        _backJump = BackFootAni[MovingPawn.State.Jump.ToString()];
        _frontSwim = FrontFootAni[MovingPawn.State.Swim.ToString()];
        _backSwim = BackFootAni[MovingPawn.State.Swim.ToString()];

        // The rest angles from the rig are added back onto the ear spring offset in UpdateEar.
        _ear1Angle = Ear1.localRotation.eulerAngles.z;
        _ear2Angle = Ear2.localRotation.eulerAngles.z;

        // anchor for the player's hands
        var handsAnchorGO = new GameObject(HandsAnchorName);
        // Parenting the anchor to Body makes it follow Body's squash scaling; UpdateAim snaps
        // HandsSlot to it each frame.
        _handsAnchor = handsAnchorGO.transform;
        _handsAnchor.parent = Body;
        _handsAnchor.position = HandsSlot.position;

        // This includes the foot animations, so SetAlive switches them on and off together with
        // any other child animation.
        _animations = GetComponentsInChildren<Animation>();
        _spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
    }

    public void SetAlive(bool state)
    {
        foreach (var animation in _animations)
        {
            animation.enabled = state;
        }

        if (state)
        {
            _feetAngle = 0;
            _feetVelocity = 0;

            // The back walk and swim clips restart half a cycle in.
            _backWalk.normalizedTime = _backSwim.normalizedTime = 0.5f;

            // reset head angles
            _headVelocity = 0;
            _headAngle = 0;
            _lastHeadAngle = 0;
            _deltaHeadAngle = 0;

            // reset ears' springs
            Ear1Spring.Reset();
            // Resetting the springs keeps ears from carrying motion over from before the pawn was
            // disabled.
            Ear2Spring.Reset();
        }
        else
        {
            // remove squeze effect, as the squeze animation is sampled
            Body.localScale = Vector3.one;
            // Scales are reset here because UpdateSqueze is what writes them each frame.
            Torso.localScale = Vector3.one;

            FeetAudioEmitter.Stop();
        }

        // set sort layer to "Bunny" on alive and to "Ragdoll" on dead
        var sortLayer = state ? DefaultSortingLayer : DisabledSortingLayer;
        // Renderers were cached in Initialize, so sprites added later keep their old sorting
        // layer.
        foreach (var renderer in _spriteRenderers)
        {
            renderer.sortingLayerName = sortLayer;
        }
    }

    public void Fade(float alpha)
    {
        foreach (var renderer in _spriteRenderers)
        {
            // Color is a struct, so it must be copied, changed and written back.
            var color = renderer.color;
            color.a = alpha;
            renderer.color = color;
        }
    }

    public void SetWeapon(Weapon weapon)
    {
        // A null or destroyed weapon clears both anchors, and UpdateAim then leaves the hands
        // where they are.
        _handMainAnchor = weapon ? weapon.MainAnchor : null;
        _handSupportAnchor = weapon ? weapon.SupportAnchor : null;
    }

    public void UpdateSqueze(float acceleration)
    {
        var dt = Time.deltaTime;

        // acceleration along the vertical axis with magnitude scale
        var deltaV = 0.5f * Mathf.Abs(acceleration) * dt * dt;

        // The displacement 0.5·|a|·dt² always pushes the spring down whatever the sign; e.g.
        // acceleration 20 at dt 0.02 gives 0.004.
        VerticalSqueze.Move(-deltaV);
        VerticalSqueze.Update(dt);

        // the squeze value
        var squeze = VerticalSqueze.X;

        // compute breath scaling
        var breadth = BreadthScale * Mathf.Sin(BreadthSpeed * Time.time + _breadthPhase);

        // apply breath scaling
        Body.localScale = new Vector3(1, 1 + squeze + BreadthHtoV * breadth, 1);
        // Positive squeze stretches Body height and narrows Torso width: with squeze 0.1, breadth
        // 0.02 and BreadthHtoV 0.5, Body y is 1.11 and Torso x is 0.92.
        Torso.localScale = new Vector3(1 - squeze + breadth, 1, 1);

        // Negative scale is only reported, not clamped.
        if (Body.localScale.y <= 0 || Torso.localScale.x <= 0)
        {
            Debug.LogWarning("Negative scale detected");
        }
    }

    public void UpdateAim(float angle)
    {
        // updates head angle
        _headAngle = Mathf.SmoothDampAngle(_headAngle, angle, ref _headVelocity, HeadAlignDamp);

        // evaluate deltaAngle
        _deltaHeadAngle = _headAngle - _lastHeadAngle;
        // The per-frame head delta is read by UpdateEar, so UpdateAim must run first each frame.
        _lastHeadAngle = _headAngle;

        Head.localRotation = Quaternion.Euler(0, 0, _headAngle);

        // update hands
        HandsSlot.position = _handsAnchor.position;
        HandsSlot.localRotation = Quaternion.Euler(0, 0, angle); // the angle is intended to be not smoothed

        // Hands follow the weapon's anchors only while SetWeapon has supplied them.
        if (_handMainAnchor)
        {
            HandMain.position = _handMainAnchor.position;
            HandMain.rotation = _handMainAnchor.rotation;
        }

        if (_handSupportAnchor)
        {
            HandSupport.position = _handSupportAnchor.position;
            HandSupport.rotation = _handSupportAnchor.rotation;
        }
    }

    public void UpdateEars(Vector2 velocity, Vector2 acceleration)
    {
        // The drag combines a velocity term and a momentum term from acceleration, both scaled by
        // the frame time, and the same vector is applied to both ears.
        var dt = Time.deltaTime;

        // computes the drag force vector on one ear
        var airDrag = dt * (EarAirDrag * velocity + 0.5f * dt * acceleration * EarMomentum);

        // update ear 1 spring
        UpdateEar(airDrag, Ear1, Ear1Spring, Ear1Length, _ear1Angle);

        // update ear 2 spring
        UpdateEar(airDrag, Ear2, Ear2Spring, Ear2Length, _ear2Angle);
    }

    private void UpdateEar(
        Vector2 drag,
        Transform ear,
        Spring earSpring,
        float earLength,
        float earAngle)
    {
        // ear direction
        var dir = (Vector2)ear.TransformVector(Vector3.up);

        // perpendicular component of the drag force
        var orthoMag = Vector2.Dot(drag, Direction * Vector2Ext.Perpendicular(dir));
        
        // radius = linear / angular
        // angular = linear / radius
        var deltaAngle = orthoMag * 360 / (2 * Mathf.PI * earLength);
        // Subtracting the head's angle change makes the ears lag behind head turns, while the drag
        // angle adds sideways swing. Example: a perpendicular drag of 0.1 on an ear of length 1
        // gives 0.1·360/(2π) ≈ 5.73 degrees.
        earSpring.Move(-_deltaHeadAngle + deltaAngle);
        earSpring.Update(Time.deltaTime);

        // set ear angle
        ear.localRotation = Quaternion.Euler(0, 0, earSpring.X + earAngle);
    }

    public void UpdateFeetAlignment(float angle, bool supported)
    {
        // On support the feet follow the surface angle with FeetAlignDamp; in the air they return
        // using FeetRecoverDamp.
        _feetAngle = Mathf.SmoothDampAngle(_feetAngle, angle, ref _feetVelocity, supported ? FeetAlignDamp : FeetRecoverDamp);

        // The angle is negated when Direction is positive to match the flipped x scale of the
        // body.
        var rotation = Quaternion.Euler(0, 0, Direction > 0 ? -_feetAngle : _feetAngle);
        var offset = (Vector2)(rotation * _feetRotationPoint);
        
        // Shifting by the pivot minus the rotated pivot keeps the point _feetRotationPoint fixed,
        // so the feet rotate about it instead of their origin.
        Feet.localPosition = _feetRotationPoint - offset;
        Feet.localRotation = rotation;
    }

    public void UpdateFeetAnimation(MovingPawn.State state, float moveSpeed, float jumpEnergy, Vector2 moveInput, bool underwater)
    {
        FeetAudioEmitter.Underwater = underwater;

        // On a state change, the old clip fades to weight 0 and the new one to weight 1 over
        // FeetAniBlendTime.
        if (_currentState != state)
        {
            // Walking sound fades out over half the blend time, except when going into a jump.
            if (_currentState == MovingPawn.State.Walk && state != MovingPawn.State.Jump)
            {
                FeetAudioEmitter.SoftStop(0.5f * FeetAniBlendTime);
            }
            if (state == MovingPawn.State.Jump)
            {
                // Jump clips restart from their beginning on every new jump.
                _frontJump.normalizedTime = 0;
                _backJump.normalizedTime = 0;
            }

            FrontFootAni.Blend(_currentState.ToString(), 0, FeetAniBlendTime);
            BackFootAni.Blend(_currentState.ToString(), 0, FeetAniBlendTime);
            
            _currentState = state;
            
            FrontFootAni.Blend(_currentState.ToString(), 1, FeetAniBlendTime);
            BackFootAni.Blend(_currentState.ToString(), 1, FeetAniBlendTime);

            if (_currentState == MovingPawn.State.Jump)
            {
                FeetAudioEmitter.Play(JumpSound);
            }
            else if (_currentState == MovingPawn.State.Walk)
            {
                FeetAudioEmitter.Play(WalkSound, 0);
            }
        }

        // Speeds are refreshed every frame for the current state only; a state other than Walk,
        // Jump or Swim leaves them unchanged.
        switch (_currentState)
        {
            case MovingPawn.State.Walk:
                {
                    // A negative moveSpeed gives a negative clip speed, so the walk plays
                    // backwards.
                    _backWalk.speed = _frontWalk.speed = FeetWalkAniSpeed * moveSpeed;

                    // Walk volume and pitch scale with absolute speed, so standing still is silent
                    // and low-pitched.
                    FeetAudioEmitter.AudioSource.volume = WalkSpeedToVolume * Mathf.Abs(moveSpeed) * WalkSound.Volume;
                    FeetAudioEmitter.AudioSource.pitch = WalkSpeedToPitch * Mathf.Abs(moveSpeed);
                } break;
            case MovingPawn.State.Jump:
                {
                    _backJump.speed = _frontJump.speed = FeetJumpAniSpeed * jumpEnergy;

                    FeetAudioEmitter.AudioSource.pitch = JumpEnergyToPitch * jumpEnergy;
                } break;
            case MovingPawn.State.Swim:
                {
                    // FeetSwimMinAniSpeed keeps the feet paddling even with no input.
                    _backSwim.speed = _frontSwim.speed = moveInput.magnitude * FeetSwimAniSpeed + FeetSwimMinAniSpeed;
                } break;
        }
    }

    void OnDrawGizmos()
    {
        // Editor gizmo: it does nothing until both ear transforms are assigned.
        if (Ear1 == null || Ear2 == null)
        {
            return;
        }

        var dir1 = Ear1.TransformVector(Vector3.up);
        var dir2 = Ear2.TransformVector(Vector3.up);

        Gizmos.color = Color.gray;
        Gizmos.DrawLine(Ear1.position, Ear1.position + Ear1Length * dir1);
        Gizmos.DrawLine(Ear2.position, Ear2.position + Ear2Length * dir2);
    }
}
