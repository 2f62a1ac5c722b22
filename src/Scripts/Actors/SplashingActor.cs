/*
 * Adds blood splashes to a physics actor: after the base hit or crush handling, it reports a
 * splash to the SplashManager found in Awake, with an amount derived from the damage.
 */
using UnityEngine;

public abstract class SplashingActor : PhysicActor
{
  #region Protected

  public enum SplashType { None, Blood, Crack }

  [SerializeField] protected SplashType Splash;
  [SerializeField] protected float SplashFactor = 1;
  [SerializeField] protected float SplashKilledFactor = 4;

  #endregion

  #region Public

  protected SplashManager SplashManager { get; private set; }
  
  #endregion

  #region Functions

  protected override void Awake()
  {
    base.Awake();
    SplashManager = Singleton<SplashManager>.Find();
  }
  
  public override void OnHit(HitActorEffect hitActorEffect, float damage)
  {
    base.OnHit(hitActorEffect, damage);
    if (Splash == SplashType.None)
    {
      return;
    }
    // IsAlive is read after base.OnHit, so a killing hit uses SplashKilledFactor: with defaults,
    // 10 damage gives 10 while the actor lives but 40 when it kills.
    var splashAmount = (IsAlive) ? damage * SplashFactor : damage * SplashKilledFactor;
    if (Splash == SplashType.Blood)
    {
      SplashManager.Apply(new BloodSplash
      {
        EventTime = hitActorEffect.EventTime,
        StartPosition = hitActorEffect.Position,
        Amount = splashAmount,
        Direction = hitActorEffect.Direction,
        Owner = this
      });
    }
  }

  public override void OnCrush(PhysicActor otherActor, Vector2 collisionPoint, float damage)
  {
    base.OnCrush(otherActor, collisionPoint, damage);
    if (Splash == SplashType.None)
    {
      return;
    }
    var splashAmount = (IsAlive) ? damage * SplashFactor : damage * SplashKilledFactor;
    if (Splash == SplashType.Blood)
    {
      // Crushes carry no event, so the splash is stamped with the current time at the collision
      // point and gets no direction.
      SplashManager.Apply(new BloodSplash
      {
        EventTime = Time.time,
        StartPosition = collisionPoint,
        Amount = splashAmount,
        Owner = this
      });
    }
  }

  #endregion
}
