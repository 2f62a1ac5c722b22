/*
 * Turns gameplay effect records into their consequences: terrain removal and pasting, decal
 * spraying, pooled FX, damage and pushing forces on actors. Each Apply overload scales the
 * record's power, amount or diameter by the inspector factors below. It then forwards the result
 * to Terrain2D, Terrain2DPainter, PhysicManager or the FX queues, all looked up in Awake.
 * Composite effects reuse simpler ones; for example, an explosion also removes ground and a ground
 * chop also shows a hit effect. Validate only logs invalid records, and processing continues
 * either way.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestructionManager : Singleton<DestructionManager>
{
  #region Private

  private Terrain2D _terrain2D;
  private Terrain2DPainter _terrain2DPainter;
  private PhysicManager _physicManager;
  private CollectionManager _collectionManager;
  
  #endregion
  
  #region Protected

  [SerializeField] protected float ActorDamageScale = 1.0f;
  [SerializeField] protected float ActorDamageToHitFX = 0.2f;
  [SerializeField] protected float DamageToForceScale = 20.0f;
  [SerializeField] protected float DamageForceDuration = 0.2f;
  
  [SerializeField] protected float CollisionDamageScale = 1.0f;
  [SerializeField] protected float TerrainCollisionDamage = 0.5f;
  [SerializeField] protected float PressureDamageScale = 1.5f;

  [SerializeField] protected float ExpPowerToDamage = 1.0f;
  [SerializeField] protected float ExpRadiusToScaleFX = 0.1f;
  [SerializeField] protected float ExpDamageToForce = 1.0f;
  [SerializeField] protected float ExpPowerToShockRadius = 2.0f;

  public float GroundAmountToRadius = 1.0f;
  [SerializeField] protected float HitPowerToScaleFX = 0.2f;
  [SerializeField] protected float HitPowerToVolume = 0.5f;
  
  [SerializeField] protected float ChopAmountToScaleFX = 2.0f;

  [SerializeField] protected float PerfDiamToRadius = 0.01f;
  
  [SerializeField] protected float ShotPowerToDamage = 1.0f;
  [SerializeField] protected float ShotDamageToForce = 4.0f;
  public float ShotRecoilScale = 1.0f;
  
  [SerializeField] protected float SlashPowerToDamage = 1.0f;
  [SerializeField] protected float SlashDamageToForce = 2.0f;
  [SerializeField] protected float SlashSharpDamage = 2.0f;
  [SerializeField] protected float SlashSharpForce = 1.0f;
  [SerializeField] protected float SlashBluntDamage = 1.0f;
  [SerializeField] protected float SlashBluntForce = 8.0f;
  
  [SerializeField] protected float TrailDiamToScaleFX = 0.2f;
  
  public float MuzzleTimeToLive = 0.1f;
  public float MuzzleTimeDev = 0.25f;
  public float MuzzleSizeDev = 0.1f;

  public float RagdollStayDeadTime = 2;
  public float RagdollFadeDeadTime = 0.2f;
  
  [SerializeField] protected float WaterDrownDamage = 0.5f;

  #endregion
  
  #region Functions

  private void Awake()
  {
    _terrain2D = Singleton<Terrain2D>.Find();
    _terrain2DPainter = Singleton<Terrain2DPainter>.Find();
    _physicManager = Singleton<PhysicManager>.Find();
    _collectionManager = Singleton<CollectionManager>.Find();
  }

  private void Validate(EffectInfo effect)
  {
    // This method is created for debugging
    if (effect.IsValid())
    {
      return;
    }
    Debug.LogWarning(effect + " failed validation");
  }

  public void ApplyCollisionDamage(PhysicActor actor, PhysicActor otherActor, Vector2 collisionPoint, float collisionEnergy, float gravityPressure)
  {
    float otherCollisionDamage = (otherActor) ? otherActor.CollisionDamage : TerrainCollisionDamage;
    // Damage counts only above the actor's threshold: with defaults, terrain (0.5) at energy 10
    // and pressure 2 gives 1*0.5*10 + 1.5*2 - 4 = 4 for a threshold of 4. A null otherActor means
    // the terrain. Multiplying by fixedDeltaTime turns it into a per-physics-step share of a
    // damage rate.
    float gain = CollisionDamageScale * otherCollisionDamage * collisionEnergy + PressureDamageScale * gravityPressure - actor.CollisionDamageThreshold;
    if (gain <= 0) return; // Not enough damage
    gain = ActorDamageScale * actor.CalcDamage(null, gain) * Time.fixedDeltaTime;
    actor.OnCrush(otherActor, collisionPoint, gain);
  }
  
  public void Apply(Explosion explosion)
  {
    Validate(explosion);
    var fx = _collectionManager.FXCollection.ExplosionFXs.Create(true);
    // Power drives both the FX size and the shock-wave radius: with defaults, power 3 gives FX
    // scale 0.3 and radius 6.
    fx.Setup(explosion.EventTime, explosion.Position, ExpRadiusToScaleFX * explosion.Power);
    fx.transform.parent = transform;
    Apply((GroundRemove) explosion);
    _physicManager.Overlap(explosion, ExpPowerToShockRadius * explosion.Power);
  }

  public void Apply(GroundPaste paste)
  {
    Validate(paste);
    _terrain2D.PasteGround(paste.Position, GroundAmountToRadius * paste.GroundAmount);
  }

  public void Apply(RaySlash ray)
  {
    Validate(ray);
    _physicManager.Raytrace(ray);
  }
  
  public void Apply(RaySlash[] rays)
  {
    // Only the first ray of a batch is validated.
    Validate(rays[0]);
    _physicManager.Raytrace(rays);
  }

  public void Apply(RayShot ray)
  {
    Validate(ray);
    _physicManager.Raytrace(ray);
  }
  
  public void Apply(RayShot[] rays)
  {
    Validate(rays[0]);
    _physicManager.Raytrace(rays);
  }
  
  public void Apply(List<GroundRemove> groundRemoves)
  {
    foreach (var groundRemove in groundRemoves)
    {
      Apply(groundRemove);
    }
  }

  private void Apply(GroundRemove remove)
  {
    Validate(remove);
    _terrain2D.RemoveGround(remove.Position, GroundAmountToRadius * remove.GroundAmount, remove.BlowOffPaint);
  }
  
  public void Apply(List<GroundChopOff> chops)
  {
    foreach (var groundChop in chops)
    {
      Apply(groundChop);
    }
  }

  public void Apply(DrownEffect drown)
  {
    Validate(drown);
    drown.Pawn.OnDrowning(drown, drown.Pawn.CalcDamage(null, ActorDamageScale * WaterDrownDamage * drown.Duration));
  }
  
  private void Apply(GroundChopOff chop)
  {
    // Chopped ground flashes a hit effect in the terrain's colour at the chop point, sized 2x its
    // amount by default, before the ground itself is removed.
    Apply(new HitEffect
    {
      EventTime = chop.EventTime,
      StartPosition = chop.Position,
      Normal = chop.Normal,
      Power = ChopAmountToScaleFX * chop.GroundAmount,
      Color = _terrain2D.GetColor(chop.Position),
      SoundSet = chop.SoundSet
    });
    Apply((GroundRemove) chop);
  }
  
  public void Apply(List<ShotTrail> trails)
  {
    Validate(trails[0]);
    foreach (var trail in trails)
    {
      var fx = _collectionManager.FXCollection.BulletTrails.Create(true);
      fx.transform.parent = transform;
      fx.Setup(trail.EventTime, trail.StartPosition, trail.EndPosition, TrailDiamToScaleFX * trail.Diameter, trail.StartPower, trail.EndPower);
    }
  }

  private void Apply(HitEffect hit)
  {
    var fx = _collectionManager.FXCollection.HitParticles.Create(true);
    fx.transform.parent = transform;
    fx.Setup(hit.EventTime, hit.StartPosition, hit.Normal, HitPowerToScaleFX * hit.Power, hit.Color, hit.SoundSet, HitPowerToVolume * hit.Power);
    // The FX follows the actor only while it is alive; otherwise it stays at the hit point.
    if (hit.Actor && hit.Actor.IsAlive)
    {
      fx.Attach(hit.Actor);
    }
  }

  public void Apply(List<Perforation> perforations)
  {
    Validate(perforations[0]);
    foreach (var perforation in perforations)
    {
      // Spray radius grows with the square root of the diameter, with strength floored at 0.25:
      // diameter 4 and strength 0.1 give 0.01*2*0.25 = 0.005. A zero diameter skips the spray but
      // still shows the hit FX.
      if (perforation.Diameter > 0)
      {
        _terrain2DPainter.SprayPerforation(perforation.StartPosition, PerfDiamToRadius * 
          Mathf.Sqrt(perforation.Diameter) * Mathf.Max(perforation.Strength, 0.25f));
      }
      Apply((HitEffect) perforation);
    }
  }
  
  public void Apply(List<SlashHitActor> hits)
  {
    Validate(hits[0]);
    var damageScale = ActorDamageScale * SlashPowerToDamage;
    var forceScale = DamageToForceScale * SlashDamageToForce;
    foreach (var hit in hits)
    {
      // Sharp edges trade force for damage and blunt ones do the reverse: with defaults, sharp
      // deals 2x damage and 40x force, while blunt deals 1x damage and 320x force. Edges other
      // than these two are dropped without damage or FX.
      switch (hit.Edge)
      {
        case MeleeWeapon.Edge.Sharp:
          Apply(hit, SlashSharpDamage * damageScale, SlashSharpForce * forceScale);
          break;
        case MeleeWeapon.Edge.Blunt:
          Apply(hit, SlashBluntDamage * damageScale, SlashBluntForce * forceScale);
          break;
      }
    }
  }
  
  public void Apply(List<ShotHitActor> hits)
  {
    Validate(hits[0]);
    var damageScale = ActorDamageScale * ShotPowerToDamage;
    var forceScale = DamageToForceScale * ShotDamageToForce;
    foreach (var hit in hits)
    {
      Apply(hit, damageScale, forceScale);
    }
  }
  
  public void Apply(List<ShockWaveHitActor> hits)
  {
    Validate(hits[0]);
    var damageScale = ActorDamageScale * ExpPowerToDamage;
    var forceScale = DamageToForceScale * ExpDamageToForce;
    foreach (var hit in hits)
    {
      Apply(hit, damageScale, forceScale);
    }
  }
  
  /// <summary>
  /// Shared by slash, shot and shock-wave hits. Damage is scaled once here, and the force is
  /// proportional to that damage.
  /// </summary>
  private void Apply(HitActorEffect hit, float damageScale, float forceScale)
  {
    var pawn = hit.Actor;
    // Ragdoll parameter might appear after actor's death when effects groups arrive.
    // In such case we recalculate the damage for dying actor.
    var isRagdoll = pawn is RagdollPawn;
    // A dead ragdoll with a known collider is first swapped for the collider's current actor.
    // isRagdoll is then cleared so the second redirect below cannot run.
    if (!pawn.IsAlive && isRagdoll && hit.Collider)
    {
      pawn = _physicManager.GetActor(hit.Collider);
      isRagdoll = false;
    }
    var damage = damageScale * pawn.CalcDamage(hit.Collider, hit.Power);
    if (pawn.IsAlive)
    {
      pawn.OnHit(hit, damage);
    }
    // Check if collider's actor died
    if (!pawn.IsAlive && isRagdoll && hit.Collider)
    {
      pawn = _physicManager.GetActor(hit.Collider);
      damage = damageScale * pawn.CalcDamage(hit.Collider, hit.Power);
      if (pawn.IsAlive)
      {
        pawn.OnHit(hit, damage);
      }
    }
    // FX power, colour and attachment follow the final pawn, so a redirected hit shows on the
    // actor that took it.
    Apply(new HitEffect
    {
      EventTime = hit.EventTime,
      Actor = pawn,
      StartPosition = hit.Position,
      Normal = hit.Normal,
      Power = ActorDamageToHitFX * damage,
      Color = pawn.HitColor,
      SoundSet = hit.SoundSet
    });
    // Pushes only living actors, for DamageForceDuration seconds; with shot defaults (force scale
    // 80), damage 5 gives force 400.
    if (pawn.IsAlive && (forceScale > 0))
    {
      pawn.ApplyForce(hit.Position, hit.Direction, forceScale * damage, DamageForceDuration, EnergyEmitter.EmitMode.Linear);
    }
  }
  
  #endregion
}
