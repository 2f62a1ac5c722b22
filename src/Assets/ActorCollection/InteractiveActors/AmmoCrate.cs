/*
 * An ammo crate refills the ammo of every ShootingWeapon a pawn carries when the pawn picks it up.
 * When the crate is destroyed, it adds a burst of randomly aimed ray shots on top of the normal
 * crate explosion. The shots are built before the base explosion coroutine runs.
 * DestructionManager applies them only after that coroutine has finished, so the explosion lands
 * first.
 */
using System.Collections;
using UnityEngine;

public class AmmoCrate : Crate
{
    [SerializeField]
    protected float Penetration = 0.0f;

    [SerializeField]
    protected int ExplodingBulletCount = 10;

    [SerializeField]
    protected float MinRange = 2.0f;

    [SerializeField]
    protected float MaxRange = 4.0f;

    [SerializeField]
    protected float MinPower = 1.0f;

    [SerializeField]
    protected float MaxPower = 2.0f;

    [SerializeField]
    protected float Offset = 0.2f;

    public override void OnInteract(Pawn pawn)
    {
        foreach (var weapon in pawn.Inventory.Weapons)
        {
            var shootingWeapon = weapon as ShootingWeapon;

            // Weapons that are not ShootingWeapon fail the cast and are skipped, so only shooting
            // weapons get refilled.
            if (shootingWeapon)
            {
                shootingWeapon.RefillAmmo();
            }
        }

        base.OnInteract(pawn);
    }

    protected override IEnumerator DelayedExplosion(BasePlayerInfo player)
    {
        // The shots are built before waiting, so they take Time.time and Position from the moment
        // of destruction, not from after the delay.
        RayShot[] shots = GetRayShots(ExplodingBulletCount, player);

        yield return DestructionManager.StartCoroutine(base.DelayedExplosion(player));

        DestructionManager.Apply(shots);
    }

    protected RayShot[] GetRayShots(int count, BasePlayerInfo player)
    {
        var shots = new RayShot[count];

        for (int i = 0; i < shots.Length; i++)
        {
            // A random angle from 0 to 360 degrees turns world up into a uniformly random 2D
            // direction for each shot.
            Vector2 direction = Quaternion.Euler(0.0f, 0.0f, Random.value * 360.0f) * Vector3.up;

            shots[i] = new RayShot
                {
                    EventTime = Time.time,
                    Owner = this,
                    Player = player,
                    Penetration = Penetration,
                    Power = Random.Range(MinPower, MaxPower),
                    Range = Random.Range(MinRange, MaxRange),
                    Ray = new Ray2D(Position, direction),
                    BarrelLength = Offset,
                    BarrelEnd = Position + Offset*direction
                };
        }

        return (shots);
    }
}
