/*
 * Base for hitscan weapons. Fire packs a RayShot and passes it to DestructionManager. The RayShot
 * holds the owner, the player, a ray from the owner's origin along the spread-adjusted shot
 * direction, and the weapon's range, power, barrel and penetration.
 */
using UnityEngine;

public abstract class RaytracingWeapon : ShootingWeapon
{
    [SerializeField]
    protected float Penetration;

    /// <summary>
    /// Each call draws a fresh random accuracy offset through GetShootDirection, so Shotgun can
    /// build several rays that spread independently.
    /// </summary>
    protected virtual RayShot GetRayShot(float time)
    {
        return new RayShot
        {
            EventTime = time,
            Player = Owner.PawnController.PlayerInfo,
            Owner = Owner,
            Ray = new Ray2D(Owner.Origin, GetShootDirection()),
            Range = Range,
            Power = Power,
            BarrelLength = BarrelLength,
            BarrelEnd = BarrelEnd,
            Penetration = Penetration
        };
    }

    protected override void Fire(float time)
    {
        DestructionManager.Apply(GetRayShot(time));
    }
}
