/*
 * Base for weapons that fire physical projectiles. Fire gets a projectile from the shared actor
 * collection, places it at the owner's origin turned along the aim, and activates it. It then
 * hands the projectile this weapon, a spread-adjusted direction, the launch energy and the launch
 * duration. The last projectile launched is kept for subclasses, such as Bazooka's laser raycast.
 */
using RestorableObject;
using UnityEngine;

public abstract class LaunchingWeapon : ShootingWeapon
{
    [SerializeField]
    protected Projectile ProjectilePrefab;
    public float LaunchEnergy = 100;
    public float LaunchDuration = 0.2f;

    protected ActorCollection ActorCollection { get; private set; }

    [Restore]
    protected Projectile LastProjectile { get; private set; }

    protected override void Awake()
    {
	    base.Awake();

        // The collection is looked up once here, so CreateProjectile only works after Awake has
        // run.
        ActorCollection = CollectionManager.Find().ActorCollection;
    }

    protected virtual Projectile CreateProjectile()
    {
	    return ActorCollection.Create<Projectile>(ProjectilePrefab.Id);
    }

	protected override void Fire(float time)
    {
        var projectile = CreateProjectile();
        // If creation fails, a warning is logged and the shot is skipped without touching
        // LastProjectile.
        if (!projectile)
        {
            Debug.LogWarning("Invalid projectile");
            return;
        }

        projectile.transform.position = Owner.Origin;
        // Turns the projectile in the 2D plane so that its up axis is the negated perpendicular of
        // the aim.
        projectile.transform.rotation = Quaternion.LookRotation(Vector3.forward, -Owner.AimDirection.Perpendicular());
        projectile.gameObject.SetActive(true);

        projectile.OnLaunch(this, GetShootDirection(), LaunchEnergy, LaunchDuration);

        LastProjectile = projectile;
	}
}
