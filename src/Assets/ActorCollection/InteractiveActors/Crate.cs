/*
 * Crate is the base for pickups that a pawn takes by interacting with them. Taking one plays an
 * optional sound and kills the crate. On death, the crate reports back to its spawner. When the
 * crate dies from a crush, a hit or leaving the bounds, it starts a delayed explosion as a
 * coroutine on DestructionManager. The explosion is captured right away but applied one frame
 * later. Subclasses change the pickup effect through OnInteract and the blast through GetExplosion
 * or DelayedExplosion.
 */
using System.Collections;
using UnityEngine;

public abstract class Crate : InteractiveActor
{
    [SerializeField]
    protected Sound TakeSound = new Sound();

    [SerializeField]
    protected float ExplosionPower = 1.0f;

    [System.NonSerialized]
    public CrateSpawner CrateSpawner;

    [System.NonSerialized]
    public int CrateId;

    protected CollectionManager CollectionManager
    {
        get;
        private set;
    }

    protected override void Awake()
    {
        base.Awake();
        // Looked up once on Awake; OnInteract needs it to create sound effects.
        CollectionManager = LanteVio.Singleton<CollectionManager>.Find();
    }

    public override void OnInteract(Pawn pawn)
    {
        if (TakeSound.AudioClip != null)
        {
            // The sound effect is parented to DestructionManager, not to the crate, so the crate's
            // Kill right after does not take the sound object with it.
            var soundFX = CollectionManager.FXCollection.SoundFXs.Create(true);

            soundFX.transform.parent = DestructionManager.transform;
            soundFX.Setup(Time.time, Position, TakeSound);
        }

        // Killing the crate triggers OnDie, which in turn removes the crate from its spawner.
        Kill();
    }

    protected override void OnDie()
    {
        base.OnDie();

        CrateSpawner.OnCrateRemove(this);
    }

    protected virtual IEnumerator DelayedExplosion(BasePlayerInfo player)
    {
        var explosion = GetExplosion(player);
        
        // Waits one frame. The explosion was already built above, so it uses the time and position
        // from when the crate died.
        yield return null;

        DestructionManager.Apply(explosion);
    }

    protected virtual Explosion GetExplosion(BasePlayerInfo player)
    {
        return new Explosion
            {
                EventTime = Time.time,
                Owner = this,
                Player = player,
                Position = transform.position,
                Power = ExplosionPower,
                GroundAmount = ExplosionPower
            };
    }

    public override void OnOutsideBounds()
    {
        base.OnOutsideBounds();

        if (IsAlive == false)
        {
            // The coroutine runs on DestructionManager, so it does not depend on this crate's own
            // object staying active. There is no player here, because no one caused the death.
            DestructionManager.StartCoroutine(DelayedExplosion(null));
        }
    }

    public override void OnCrush(PhysicActor otherActor, Vector2 collisionPoint, float damage)
    {
        base.OnCrush(otherActor, collisionPoint, damage);

        if (IsAlive == false)
        {
            DestructionManager.StartCoroutine(DelayedExplosion(null));
        }
    }

    public override void OnHit(HitActorEffect hitActorEffect, float damage)
    {
        base.OnHit(hitActorEffect, damage);

        if (IsAlive == false)
        {
            // The attacking player from the hit is passed on, so the resulting explosion is
            // credited to them.
            DestructionManager.StartCoroutine(DelayedExplosion(hitActorEffect.Player));
        }
    }
}
