/*
 * Turns a hit into an explosion captured at impact and applied one frame later by a coroutine on
 * DestructionManager.
 */
using UnityEngine;

public abstract class ExplosiveProjectile : Projectile
{
    protected override void Trigger(PhysicActor actor)
    {
        DestructionManager.StartCoroutine(DelayedExplosion());
    }

    private System.Collections.IEnumerator DelayedExplosion()
    {
        Explosion explosion = GetExplosion();
        // Fields were captured before this wait, so the delayed apply uses the impact-time
        // position and time.
        yield return null;
        DestructionManager.Apply(explosion);
    }

    protected Explosion GetExplosion()
    {
        return new Explosion
        {
            EventTime = Time.time,
            Player = Player,
            Owner = this,
            Position = Position,
            Power = Power,
            GroundAmount = Power
        };
    }
}
