/*
 * A pooled actor with health. OnRecycle and OnSpawn revive it at full health, and ApplyDamage
 * lowers health and calls Kill at zero or below. Update then waits StayDeadTime, fades over
 * FadeDeadTime, hides the actor and returns it to its queue. Subclasses react through the
 * OnDamage, OnDie, Fade and Hide hooks.
 */
using UnityEngine;

/// <summary>
/// A pooled game object with health: it takes damage and dies, stays dead a while, fades, hides and goes back to its queue.
/// </summary>
public abstract class Actor : QueueObject
{
    [SerializeField] private int _id;
    [SerializeField] private string _publicName;
    [SerializeField] private float _initialHealth = 1.0f;
    [SerializeField] protected float StayDeadTime;
    [SerializeField] protected float FadeDeadTime;

    /// <summary>
    /// Time of death, or -1 when no death sequence is pending.
    /// </summary>
    private float _deathTime = -1.0f;

    public int Id
    {
        get { return _id; }
        set { _id = value; }
    }

    public string PublicName
    {
        get { return _publicName; }
    }

    public Vector2 Position
    {
        get { return transform.position; }
        // Sets only x and y and keeps the existing z.
        set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
    }

    public bool IsAlive { get; private set; }

    public float Health { get; private set; }

    public float InitialHealth
    {
        get { return _initialHealth; }
    }

    public AudioEmitter AudioEmitter { get; protected set; }

    public virtual Transform EffectAnchor
    {
        get { return transform; }
    }

    protected PhysicManager PhysicManager { get; private set; }

    #region Unity Methods

    protected virtual void Awake()
    {
        PhysicManager = Singleton<PhysicManager>.Find();
        AudioEmitter = GetComponentInChildren<AudioEmitter>();
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void Update()
    {
        if (IsAlive || _deathTime < 0)
        {
            return;
        }

        // Seconds since death. With a StayDeadTime of 2 and a FadeDeadTime of 1, Fade gets 1 - 0.5
        // / 1 = 0.5 at 2.5 seconds, and at 3 seconds the actor hides and goes back.
        var dead = Time.time - _deathTime;
        if (dead < StayDeadTime)
        {
            return;
        }
        // When FadeDeadTime is 0, this test fails as soon as the stay is over, so the division
        // below never runs with zero.
        if (dead < StayDeadTime + FadeDeadTime)
        {
            Fade(1 - (dead - StayDeadTime) / FadeDeadTime);
            return;
        }

        _deathTime = -1.0f;
        Hide();
        ReturnToQueue();
    }

    #endregion

    #region Life

    public override void OnRecycle()
    {
        base.OnRecycle();
        IsAlive = true;
        Health = InitialHealth;
        _deathTime = -1.0f;
    }

    /// <summary>Revives and activates the actor where it has been placed.</summary>
    public virtual void OnSpawn()
    {
        OnRecycle();
        gameObject.SetActive(true);
    }

    public void ApplyDamage(float amount)
    {
        if (!IsAlive)
        {
            return;
        }

        Health -= amount;
        // OnDamage runs before Kill, so it also sees the killing hit; Health may end below zero.
        OnDamage(amount);
        if (Health <= 0)
        {
            Kill();
        }
    }

    public void ApplyHealing(float amount)
    {
        if (IsAlive)
        {
            // Healing is capped at InitialHealth, and a dead actor gets none.
            Health = Mathf.Min(Health + amount, InitialHealth);
        }
    }

    public void Kill()
    {
        if (!IsAlive)
        {
            return;
        }

        // IsAlive is cleared first, so Kill works at any health but runs only once per life.
        IsAlive = false;
        _deathTime = Time.time;
        OnDie();

        // An inactive pooled actor (a weapon in an inventory) has nothing to show: it goes back at once.
        if (Queue != null && !gameObject.activeInHierarchy)
        {
            _deathTime = -1.0f;
            ReturnToQueue();
        }
    }

    public virtual void OnOutsideBounds()
    {
        Kill();
    }

    protected virtual void OnDamage(float amount)
    {
    }

    protected virtual void OnDie()
    {
    }

    protected virtual void Fade(float alpha)
    {
    }

    protected virtual void Hide()
    {
    }

    protected void AlignToGravityDirection()
    {
        // Turns the actor about the z axis so its up axis follows GetGravityUp at its position.
        // This needs Awake to have found the PhysicManager.
        transform.rotation = Quaternion.LookRotation(Vector3.forward, PhysicManager.GetGravityUp(Position));
    }

    #endregion
}
