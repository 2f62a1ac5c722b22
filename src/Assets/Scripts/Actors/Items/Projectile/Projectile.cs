/*
 * Projectile carries a launched item from its weapon through arming to a single trigger. OnLaunch
 * records the launch time, power, weapon, owner and player, then Launch starts the projectile at
 * the owner's velocity and applies the launch force. While it sits on the unarmed layer,
 * FixedUpdate keeps checking overlaps. Once the owner is clear, the projectile moves to the armed
 * layer and shows its trail, and with a contact fuse any other actor in contact sets it off. A
 * time fuse, a collision under a contact fuse, or death all route through OnTrigger, which runs
 * the subclass Trigger at most once and then kills the projectile.
 */
using System;
using System.Linq;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

[RequireComponent(typeof(CircleCollider2D))]
abstract public class Projectile : Item
{
    // Projectile tries to explode once it overlaps other actor's collider.
    // The explosion check mashup is as follows (ranked from the heighest priority);
    // - If this projectile is not armed, arm it when it is outside the overlaping region of its weapon owner.
    // - If this projectile is not armed and with contact fuse, explode if it overlaps an actor collider which is not its weapon owner.

    [RestorableObject.Restore]
    public float LaunchTime { get; private set; }
    [RestorableObject.Restore]
    public float Power { get; private set; }
    [RestorableObject.Restore]
    public LaunchingWeapon Weapon { get; private set; }
    [RestorableObject.Restore]
    public Pawn WeaponOwner { get; private set; }
    [RestorableObject.Restore]
    public BasePlayerInfo Player { get; private set; }
    [RestorableObject.Restore]
    public bool Triggered
    {
        // The triggered state lives in the layer itself, so arming and triggering are mutually
        // exclusive layer values: after triggering, the object sits on the ignore-raycast layer.
        get { return gameObject.layer == _triggeredLayer; }
        // Setting false returns the projectile to the unarmed layer, not the armed one.
        private set { gameObject.layer = value ? _triggeredLayer : _unarmedLayer; }
    }

    /// <summary>
    /// A value of zero or less disables the time fuse, because Update only checks it when TimeFuse
    /// &gt; 0.
    /// </summary>
    [SerializeField] protected float TimeFuse;
    [SerializeField] protected bool ContactFuse = true;
    /// <summary>
    /// This is the radius used to find the owner while unarmed; actual contact uses the collider's
    /// own radius.
    /// </summary>
    [SerializeField] protected float UnarmedRadius = 0.5f;
    [SerializeField] protected TrailRenderer Trail;

    private CircleCollider2D _circleCollider;

    private int _unarmedLayer;
    private int _armedLayer;
    private int _triggeredLayer;

    protected override void Awake()
    {
        // Triggered, FixedUpdate and the gizmo compare gameObject.layer against these three cached
        // indices.
        _unarmedLayer = LayerMask.NameToLayer("Projectile");
        _armedLayer = PhysicManager.DefaultLayer;
        _triggeredLayer = PhysicManager.IgnoreRaycastLayer;

        base.Awake();

        _circleCollider = GetComponent<CircleCollider2D>();
        // The overlap queries are centered on transform.position with the collider radius, so an
        // offset collider would make them miss its real shape.
        if (_circleCollider.offset != Vector2.zero)
        {
            Debug.LogWarning("Circle collider should be centered");
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The trail stays hidden until UnarmedCheck arms the projectile.
        Trail.enabled = false;
    }

    public void OnLaunch(LaunchingWeapon weapon, Vector2 direction, float energy, float duration)
    {
        LaunchTime = Time.time;
        Weapon = weapon;
        Power = Weapon.Power;
        WeaponOwner = Weapon.Owner;
        // The player is reached through the owner's controller, so the weapon must have an owner
        // with a controller at launch.
        Player = WeaponOwner.PawnController.PlayerInfo;

        Launch(direction, energy, duration);
    }

    virtual protected void Launch(Vector2 direction, float energy, float duration)
    {
        // Starting from the owner's velocity makes the launch force act relative to the moving
        // shooter.
        Rigidbody2D.velocity = WeaponOwner.Velocity;
        SyncInterpolation(WeaponOwner);
        ApplyForce(direction, energy, duration, EnergyEmitter.EmitMode.Linear);
    }

    protected override void Update()
    {
        base.Update();

        // Example: launched at Time.time 10 with TimeFuse 3, it triggers on the first Update where
        // Time.time is at least 13.
        if (TimeFuse > 0 && Time.time >= (LaunchTime + TimeFuse))
        {
            OnTrigger(this);
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Only unarmed projectiles scan overlaps; armed ones rely on OnCollisionEnter2D.
        if (gameObject.layer == _unarmedLayer)
        {
            UnarmedCheck();
        }
    }

    void UnarmedCheck()
    {
        var otherActor = false;
        var ownerActor = false;

        var actors = PhysicManager.OverlapProjectile(transform.position, UnarmedRadius);
        foreach (var actor in actors)
        {
            if (actor == WeaponOwner)
            {
                ownerActor = true;
            }
            else
            {
                otherActor = true;
            }

            // Once both kinds of actor have been seen, further results cannot change either flag.
            if (ownerActor && otherActor)
            {
                break;
            }
        }

        // arm this projectile
        if (!ownerActor)
        {
            // Arming happens as soon as the owner is outside UnarmedRadius, even if the contact
            // check below fires in the same call.
            gameObject.layer = _armedLayer;
            Trail.enabled = true;
        }

        // The wider UnarmedRadius scan only gates this second, tighter scan at the collider
        // radius; the first non-owner actor actually touching sets it off.
        if (otherActor && ContactFuse)
        {
            var contactActors = PhysicManager.OverlapProjectile(transform.position, _circleCollider.radius);
            foreach (var actor in contactActors)
            {
                if (actor != WeaponOwner)
                {
                    OnTrigger(actor);
                    return;
                }
            }
        }
    }

    void OnTrigger(PhysicActor actor)
    {
        // Triggered is set before Trigger and Kill, so re-entry from the time fuse, a collision or
        // OnDie calling back here returns early and Trigger runs only once.
        if (Triggered)
        {
            return;
        }

        Triggered = true;

        Trigger(actor);

        // The projectile is killed only if still alive, since OnTrigger can be reached from OnDie.
        if (IsAlive)
        Kill();
    }

    abstract protected void Trigger(PhysicActor actor);

    override protected void OnCollisionEnter2D(Collision2D collision)
    {
        base.OnCollisionEnter2D(collision);

        if (ContactFuse)
        {
            // Any collision counts here, including with the owner, unlike the unarmed overlap
            // check, which skips the owner.
            OnTrigger(PhysicManager.GetActor(collision.collider));
        }
    }

    protected override void OnDie()
    {
        base.OnDie();

        OnTrigger(this);
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // The arming radius is drawn only while the projectile is still unarmed.
        if (gameObject.layer != _unarmedLayer)
        {
            return;
        }

        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, UnarmedRadius);
    }
}
