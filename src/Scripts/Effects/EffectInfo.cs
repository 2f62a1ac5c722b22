/*
 * Data records describing effects, each stamped with an EventTime. The hierarchy groups ray
 * effects, actor hits, surface hits, ground changes, trails and drowning. Subclasses only add
 * fields, except RayEffect, which also tightens validation. BloodSplash stands apart with its own
 * EventTime and no IsValid.
 */
using UnityEngine;

/// <summary>
/// What a shot, a slash, an explosion or the water does, recorded at the time it happens and applied by the managers.
/// </summary>
public abstract class EffectInfo
{
    public float EventTime;

    public virtual bool IsValid()
    {
        // A negative or NaN event time marks the record as invalid.
        return EventTime >= 0 && !float.IsNaN(EventTime);
    }
}

public class RayEffect : EffectInfo
{
    public Ray2D Ray;
    public float Range;
    public float Power;
    public BasePlayerInfo Player;
    public PhysicActor Owner;

    public override bool IsValid()
    {
        // A ray also needs a positive range and a nonzero direction.
        return base.IsValid() && Range > 0 && Ray.direction != Vector2.zero;
    }
}

/// <summary>
/// A shot is a RayEffect, so the ray check validates it.
/// </summary>
public class RayShot : RayEffect
{
    public float Penetration;
    public float BarrelLength;
    public Vector2 BarrelEnd;
}

public class RaySlash : RayEffect
{
    public float Radius;
    public float GroundRemove;
    public MeleeWeapon.Edge Edge;
}

/// <summary>
/// Holds the fields shared by shot, shock-wave and slash hits; only slash hits add an Edge.
/// </summary>
public class HitActorEffect : EffectInfo
{
    public BasePlayerInfo Player;
    public PhysicActor Owner;
    public PhysicActor Actor;
    public Collider2D Collider;
    public Vector2 Position;
    public Vector2 Direction;
    public Vector2 Normal;
    public float Power;
    public SoundSet SoundSet;
}

public class ShotHitActor : HitActorEffect
{
}

public class ShockWaveHitActor : HitActorEffect
{
}

public class SlashHitActor : HitActorEffect
{
    public MeleeWeapon.Edge Edge;
}

public class HitEffect : EffectInfo
{
    public PhysicActor Actor;
    public Vector2 StartPosition;
    public Vector2 Normal;
    public float Power;
    public Color Color;
    public SoundSet SoundSet;
}

public class Perforation : HitEffect
{
    public float Diameter;
    public float Strength;
}

/// <summary>
/// Explosion and GroundChopOff extend this class, so they also carry Position, GroundAmount and
/// BlowOffPaint.
/// </summary>
public class GroundRemove : EffectInfo
{
    public Vector2 Position;
    public float GroundAmount;
    public bool BlowOffPaint;
}

public class Explosion : GroundRemove
{
    public PhysicActor Owner;
    public BasePlayerInfo Player;
    public float Power;
}

public class GroundChopOff : GroundRemove
{
    public Vector2 Normal;
    public SoundSet SoundSet;
}

public class GroundPaste : EffectInfo
{
    public Vector2 Position;
    public float GroundAmount;
}

/// <summary>
/// Only the base time check validates a trail; its positions are not checked.
/// </summary>
public class ShotTrail : EffectInfo
{
    public float Diameter;
    public Vector2 StartPosition;
    public Vector2 EndPosition;
    public float StartPower;
    public float EndPower;
}

public class DrownEffect : EffectInfo
{
    public BasePlayerInfo Player;
    public Pawn Pawn;
    public float Duration;
}

/// <summary>Blood from a hit actor; applied by the SplashManager, not validated.</summary>
public class BloodSplash
{
    public float EventTime;
    public Vector2 StartPosition;
    public float Amount;
    public Vector2 Direction;
    public SplashingActor Owner;
}
