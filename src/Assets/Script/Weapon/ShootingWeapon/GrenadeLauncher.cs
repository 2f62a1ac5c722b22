/*
 * A launching weapon with two projectile types. Alternate fire toggles AltMode and plays the
 * alt-fire sound, and AltMode picks both the prefab used for the next launch and the fire-mode
 * icon.
 */
using RestorableObject;
using UnityEngine;

public class GrenadeLauncher : LaunchingWeapon
{
    [SerializeField]
    protected Projectile ProjectileAltPrefab;
    [SerializeField]
    protected Sprite ProjectileIcon;
    [SerializeField]
    protected Sprite ProjectileAltIcon;

    [Restore]
    public bool AltMode { get; private set; }

    public override Sprite FireModeIcon
    {
        get { return AltMode ? ProjectileAltIcon : ProjectileIcon; }
    }

    protected override Projectile CreateProjectile()
    {
        // In alt mode the projectile comes from the ActorCollection that the base Awake looked up.
        return AltMode ? ActorCollection.Create<Projectile>(ProjectileAltPrefab.Id) : base.CreateProjectile();
    }

    protected override void OnFireAltDown()
    {
        AltMode = !AltMode;

        AudioEmitter.Play(FireAltSound);
    }
}
