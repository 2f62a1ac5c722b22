/*
 * Bunny is a MovingPawn that hands its visuals to BunnyBody and its sounds to BunnyVoice, both
 * required on the same object. Base hooks are extended so damage, crate interaction and death play
 * voice lines. Weapon changes and fading pass through to the body. Each frame the pawn's motion
 * state is fed into the body's update methods, with head aim updated before the ears.
 */
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

[RequireComponent(typeof(BunnyVoice))]
[RequireComponent(typeof(BunnyBody))]
public class Bunny : MovingPawn
{
    public BunnyVoice BunnyVoice { get; private set; }
    [SerializeField] protected float InteractionRange = 2;

    private BunnyBody _bunnyBody;

    #region Overrides

    protected override void Awake()
    {
        base.Awake();

        _bunnyBody = GetComponent<BunnyBody>();
        // The body is initialized in Awake so that OnEnable's SetAlive finds its cached animations
        // and renderers.
        _bunnyBody.Initialize();

        BunnyVoice = GetComponent<BunnyVoice>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        _bunnyBody.SetAlive(true);

        UpdateRagdoll();
    }

    public override void SetWeapon(Weapon weapon)
    {
        base.SetWeapon(weapon);

        _bunnyBody.SetWeapon(weapon);
    }

    protected override void OnDamage(float damage)
    {
        base.OnDamage(damage);

        // BunnyVoice decides from health and diving whether any sound plays at all.
        BunnyVoice.PlayPain(Health, Diving);
    }

    protected override void OnInteracted(InteractiveActor actor)
    {
        base.OnInteracted(actor);

        if (actor is Crate)
        {
            BunnyVoice.PlayGreedy(Diving);
        }
    }

    protected override void UpdateBodyAnimation()
    {
        // The body only sees the pawn's acceleration in frames with no LastForce; otherwise squash
        // and ears get zero acceleration.
        var accel = LastForce == Vector2.zero ? Acceleration : Vector2.zero;

        _bunnyBody.Direction = Direction;
        _bunnyBody.UpdateSqueze(Vector2.Dot(Up, accel));
        _bunnyBody.UpdateAim(AimAngle);
        _bunnyBody.UpdateEars(Rigidbody2D.velocity, accel);
        _bunnyBody.UpdateFeetAlignment(SupportRotation.eulerAngles.z, IsSupported);
        // WateredCount above zero is passed as the underwater flag for foot sounds.
        _bunnyBody.UpdateFeetAnimation(MoveState, MoveSpeed, JumpStrength, InputMove, WateredCount > 0);
    }

    protected override void Update()
    {
        base.Update();

        if (IsAlive)
        {
            // The interactive target is traced along the aim direction within InteractionRange
            // each frame, and a dead target is dropped.
            InteractiveTarget = PhysicManager.TraceInteractive(Origin, AimDirection, InteractionRange);

            if (InteractiveTarget != null && !InteractiveTarget.IsAlive)
            {
                InteractiveTarget = null;
            }
        }
    }

    protected override void Fade(float alpha)
    {
        base.Fade(alpha);

        _bunnyBody.Fade(alpha);
    }

    protected override void OnDie()
    {
        // The death voice and the body's switch to the ragdoll state run before base.OnDie.
        BunnyVoice.PlayDead(Diving);

        _bunnyBody.SetAlive(false);

        base.OnDie();
    }

    #endregion
}
