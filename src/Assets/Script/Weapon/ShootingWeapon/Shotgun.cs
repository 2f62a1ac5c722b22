/*
 * Fires ShotsPerFire rays at once. Each ray gets its own random accuracy offset and an equal share
 * of Power.
 */
using UnityEngine;

public class Shotgun : RaytracingWeapon
{
    [SerializeField]
    protected int ShotsPerFire = 1;

    protected override void Fire(float time)
    {
        var rayShots = new RayShot[ShotsPerFire];
        for (var i = 0; i < rayShots.Length; i++)
        {
            var rayShot = GetRayShot(time);
            // Power 60 with 6 shots gives each ray 10.
            rayShot.Power /= ShotsPerFire;
            rayShots[i] = rayShot;
        }

        DestructionManager.Apply(rayShots);
    }
}
