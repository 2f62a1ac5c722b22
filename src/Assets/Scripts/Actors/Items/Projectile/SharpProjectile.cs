/*
 * SharpProjectile is an abstract Projectile whose Trigger does nothing, so triggering only kills
 * it.
 */
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

abstract public class SharpProjectile : Projectile
{
    protected override void Trigger(PhysicActor actor)
    {

    }
}
