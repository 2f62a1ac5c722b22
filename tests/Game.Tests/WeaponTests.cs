/*
 * Checks weapons, crates and the crate spawner on the "Hills" map, using the first player's keys
 * and mouse as input through Play and Host. Most tests call Equip first: it starts the map, sets
 * the first bunny on the ground and gives it the weapon, aimed right. Opponent, Before and Crate
 * then place targets relative to that bunny's position or aim. Players are sorted by PlayerNumber,
 * so index 0 and 1 name the same bunnies on every call. Private fields are reached through
 * Build.Get and Build.Set, and Ground sums polygon area so that carved terrain shows up as a
 * smaller number.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The weapons of each class fired by the first player's keys, the crates and their spawner.</summary>
public class WeaponTests
{
    /// <summary>
    /// Looked up on each read rather than stored, so nothing from an earlier map is kept.
    /// </summary>
    private static ActorCollection Actors
    {
        get { return Play.Find<CollectionManager>().ActorCollection; }
    }

    /// <summary>
    /// Sorting by PlayerNumber makes the index independent of the order FindObjectsOfType returns;
    /// an index past the player count throws IndexOutOfRangeException.
    /// </summary>
    private static PlayerInfo Player(int player)
    {
        return Object.FindObjectsOfType<PlayerInfo>().OrderBy(p => p.PlayerNumber).ToArray()[player];
    }

    private static Bunny Pawn(int player)
    {
        // The cast throws InvalidCastException when the controlled pawn is not a Bunny.
        return (Bunny)Player(player).PawnController.Pawn;
    }

    private static float Ground
    {
        // Total area of every polygon of every ground in the first terrain layer. Tests read it
        // before and after a blast or a swing and expect it to fall where terrain was carved.
        get { return Play.Find<Terrain2D>().Layers[0].GroundGrid.Grounds.Cast<Ground>().Sum(g => g.Polygons.Sum(p => p.Area)); }
    }

    /// <summary>Starts the map and puts the weapon in the hands of the first bunny, standing at x (on the ground; flat under the ledge), aiming right.</summary>
    private static T Equip<T>(int id, float x = 70) where T : Weapon
    {
        Play.Start("Hills");
        Play.Wait(2.5f);
        // Casts down from y 35 for up to 30 units against the Terrain Raycast layer only, so the
        // bunny lands on the surface below x. A miss gives a default hit whose point is the zero
        // vector.
        Pawn(0).Position = Physics2D.Raycast(new Vector2(x, 35), Vector2.down, 30, 1 << LayerMask.NameToLayer("Terrain Raycast")).point;
        var inventory = Pawn(0).Inventory;
        // The weapon is added only when none with this id is carried, so a weapon the bunny starts
        // with is reused rather than duplicated.
        if (inventory.Weapons.All(w => w.Id != id))
            inventory.Add(Actors.Create<Weapon>(id));
        // The index is searched after any add, so it points at the weapon with this id.
        inventory.EquipWeapon(inventory.Weapons.ToList().FindIndex(w => w.Id == id));
        Aim(1, 0);
        Play.Wait(1);
        // The cast throws when T does not match the weapon type created for id.
        return (T)inventory.CurrentWeapon;
    }

    /// <summary>Moves the mouse far enough that the aim points along (x, y).</summary>
    private static void Aim(float x, float y)
    {
        // Moves the mouse 1000 pixels from where it is along the unit direction, so only the
        // direction counts; for example, Aim(1, 1) shifts it by about (707, 707). A zero vector
        // normalizes to zero and leaves the mouse where it is.
        Host.SetMouse((Vector2)Input.mousePosition + new Vector2(x, y).normalized * 1000);
        Host.Step(3);
    }

    /// <summary>Puts an actor where the first bunny aims, at the distance given.</summary>
    private static T Before<T>(T actor, float distance) where T : PhysicActor
    {
        // The actor goes in the line of fire: with aim (1, 0) and distance 4 it sits 4 units right
        // of Origin.
        actor.Position = Pawn(0).Origin + distance * Pawn(0).AimDirection;
        // Velocity is cleared so the actor starts at rest at its new spot.
        actor.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Host.Step();
        return actor;
    }

    /// <summary>The second bunny, on the first one's level at the distance given.</summary>
    private static Bunny Opponent(float distance)
    {
        // Same ground level, raised 0.3, then given 0.3 seconds to settle before it is used as a
        // target.
        Pawn(1).Position = Pawn(0).Position + new Vector2(distance, 0.3f);
        Play.Wait(0.3f);
        return Pawn(1);
    }

    private static Crate Crate(int kind, float distance)
    {
        // Builds a crate the way the spawner links it: the spawner and CrateId are set before
        // OnSpawn, then the crate is moved into the aim. In these tests kind 0 holds a _weaponId,
        // kind 1 refills ammo and kind 2 restores health.
        var crate = Actors.Create<Crate>(kind);
        crate.CrateSpawner = Play.Find<CrateSpawner>();
        crate.CrateId = kind;
        crate.OnSpawn();
        return Before(crate, distance);
    }

    private static void Hold(KeyCode key, float seconds)
    {
        // Holds the key for the given seconds, then steps one frame after release so the release
        // is seen before the next check.
        Host.Press(key);
        Play.Wait(seconds);
        Host.Release(key);
        Host.Step();
    }

    [Fact]
    public void AGunShootsFromItsClipHurtsWhatItHitsKicksSpreadsZoomsAndReloadsFromItsReserve()
    {
        var gun = Equip<ShootingWeapon>(WeaponId.Glock);
        var victim = Opponent(3);
        var spread = gun.SpreadAngle;

        Play.Key(KeyCode.Mouse0);

        // Hurt but not killed: health between 0.01 and 0.99.
        Assert.InRange(victim.Health, 0.01f, 0.99f);
        // One shot takes the clip from 12 to 11 and leaves the reserve at 48. The reload below
        // moves one round across, giving 12 and 47.
        Assert.Equal(new[] { 11, 48 }, new[] { gun.ClipAmmo, gun.Ammo });
        Assert.True(gun.SpreadAngle > spread);
        // Ten frames after the shot the shooter has moved left, against the aim, by more than
        // 0.01.
        var x = Pawn(0).Position.x;
        Host.Step(10);
        Assert.True(Pawn(0).Position.x < x - 0.01f);

        Play.Key(KeyCode.R);
        Play.Wait(1.2f);
        Assert.Equal(new[] { 12, 47 }, new[] { gun.ClipAmmo, gun.Ammo });

        // Without a reload clip in its animation, it reloads all the same.
        Play.Key(KeyCode.Mouse0);
        // Cleared after the second shot, so this reload runs without the clip: 11 becomes 12 and
        // the reserve drops from 47 to 46.
        Build.Set(gun, "_aniReload", null);
        Play.Key(KeyCode.R);
        Play.Wait(1.2f);
        Assert.Equal(new[] { 12, 46 }, new[] { gun.ClipAmmo, gun.Ammo });

        var camera = Player(0).PlayerView.SplitCamera.Camera;
        var size = camera.orthographicSize;
        Host.Press(KeyCode.Mouse1);
        Play.Wait(1);
        // Holding alt fire grows this player's camera orthographic size by more than 0.5.
        Assert.True(camera.orthographicSize > size + 0.5f);
    }

    [Fact]
    public void ReloadingWithAnEmptyReserveLeavesTheClipEmpty()
    {
        var gun = Equip<ShootingWeapon>(WeaponId.SawedOff);
        // Set by reflection: the reserve is empty while the clip is still full.
        typeof(ShootingWeapon).GetProperty("Ammo").SetValue(gun, 0);
        Play.Key(KeyCode.Mouse0);
        Play.Wait(1);
        Play.Key(KeyCode.Mouse0);
        Play.Wait(1);

        Play.Key(KeyCode.R);
        Play.Key(KeyCode.Mouse0);
        Play.Wait(2);

        // Two shots, a reload with nothing in reserve and a further shot leave both counts at
        // zero.
        Assert.Equal(new[] { 0, 0 }, new[] { gun.ClipAmmo, gun.Ammo });
    }

    [Fact]
    public void AShotgunFiresSeveralWeakerShotsAtOnce()
    {
        var shotgun = Equip<Shotgun>(WeaponId.PumpAction);
        var victim = Opponent(3);
        var trails = Object.FindObjectsOfType<BulletTrailFX>().Length;

        Play.Key(KeyCode.Mouse0);

        // Trail effects are counted before and after, so eight or more new ones come from a single
        // press.
        Assert.True(Object.FindObjectsOfType<BulletTrailFX>().Length - trails >= 8);
        // Total damage is at most the shotgun's Power, so each of the several shots carries only
        // part of it.
        Assert.InRange(1 - victim.Health, 0.01f, shotgun.Power);
    }

    [Fact]
    public void TheBazookasMissileFliesFollowsTheLaserWhileAltFireIsHeldAndCarvesTheGroundWhereItExplodes()
    {
        var bazooka = Equip<Bazooka>(WeaponId.Bazooka);
        // A slight upward aim keeps the laser target ahead of the bunny.
        Aim(1, 0.1f);
        var ground = Ground;
        Host.Press(KeyCode.Mouse1);
        Host.Step(3);
        // Three frames of alt fire give Target a value; .Value throws if it is still null.
        var ahead = bazooka.Target.Value;
        Play.Key(KeyCode.Mouse0);
        // Single throws unless exactly one missile exists.
        var missile = Object.FindObjectsOfType<Missle>().Single();
        Play.Wait(0.2f);
        Assert.True(missile.Velocity.x > 5);

        Aim(1, 1);
        var target = bazooka.Target.Value;
        // Raising the aim to 45 degrees in flight lifts the laser target more than 10 units while
        // the laser stays on.
        Assert.True(((LineRenderer)Build.Get(bazooka, "Laser")).enabled && target.y > ahead.y + 10);
        while (missile.IsAlive)
            Host.Step();
        Host.Release(KeyCode.Mouse1);
        Host.Step(2);

        Assert.True(Ground < ground - 1);
        // More than one unit of ground area is gone, and an explosion effect lies within 1 of the
        // raised target, so the missile followed the laser.
        Assert.Contains(Object.FindObjectsOfType<ExplosionFX>(), fx => ((Vector2)fx.transform.position - target).magnitude < 1);
    }

    [Fact]
    public void TheGrenadeLauncherThrowsGrenadesThatExplodeOnTheirFuseAndItsAltFireSwitchesToContactGrenades()
    {
        var launcher = Equip<GrenadeLauncher>(WeaponId.GrenadeLauncher);
        Aim(1, 0.5f);
        var ground = Ground;
        Play.Key(KeyCode.Mouse0);
        // Filtering by IsAlive picks the one live grenade and skips dead ones left in the scene.
        var grenade = Object.FindObjectsOfType<Grenade>().Single(g => g.IsAlive);
        Play.Wait(2.5f);
        // Still alive after 2.5 seconds and over 10 units ahead, then dead one second later: the
        // fuse sets it off, not the first impact.
        Assert.True(grenade.IsAlive && grenade.Position.x > Pawn(0).Position.x + 10);
        Play.Wait(1);
        Assert.False(grenade.IsAlive);
        Assert.True(Ground < ground - 0.5f);

        Play.Key(KeyCode.R);
        Play.Wait(1.2f);
        Play.Key(KeyCode.Mouse1);
        // The reload comes first; alt fire then switches AltMode on.
        Assert.True(launcher.AltMode);
        Play.Key(KeyCode.Mouse0);
        var contact = Object.FindObjectsOfType<Grenade>().Single(g => g.IsAlive);
        Assert.NotEqual(grenade.Id, contact.Id);
        Play.Wait(2.5f);
        // The contact grenade is gone within 2.5 seconds, while the fuse grenade was still alive
        // at that point.
        Assert.False(contact.IsAlive);
    }

    [Fact]
    public void ALaunchersProjectilesStillExplodeWhenTheirPoolHandsThemOutAgain()
    {
        Equip<GrenadeLauncher>(WeaponId.GrenadeLauncher);
        Aim(1, -0.2f);
        // Aimed slightly down, with alt mode on, so the grenades are contact grenades.
        Play.Key(KeyCode.Mouse1);
        // Ten shots in five rounds, with a check after every other one, so later rounds use
        // grenades again after earlier ones have exploded.
        for (var shot = 0; shot < 5; shot++)
        {
            Play.Key(KeyCode.Mouse0);
            Play.Wait(0.6f);
            Assert.DoesNotContain(Object.FindObjectsOfType<Grenade>(), g => g.IsAlive);
            Play.Key(KeyCode.Mouse0);
            Play.Wait(1.1f);
        }
    }

    [Fact]
    public void TheGravityGunGrabsAnActorPullsItInAndThrowsItWithAChargedAltFire()
    {
        Equip<GravityGun>(WeaponId.GravityGun);
        var victim = Opponent(4);
        var errors = 0; // alt fire with nothing caught
        // Counts exception logs raised while alt fire is held with nothing caught. The handler is
        // removed before asserting, so later logs are not counted.
        System.Action<LogType, string> log = (type, text) => errors += type == LogType.Exception ? 1 : 0;
        Debug.Logged += log;
        Hold(KeyCode.Mouse1, 0.5f);
        Debug.Logged -= log;
        Assert.Equal(0, errors);

        Host.Press(KeyCode.Mouse0);
        Play.Wait(1);
        // A second of main fire pulls the victim from 4 units away to within 2.
        Assert.True(victim.Position.x - Pawn(0).Position.x < 2);

        Hold(KeyCode.Mouse1, 1);
        Play.Wait(0.2f);
        Host.Release(KeyCode.Mouse0);
        // With main fire still held, a one-second alt fire charge, once released, throws the
        // victim right faster than 5.
        Assert.True(victim.Velocity.x > 5);
    }

    [Fact]
    public void TheExtinguisherPushesItsOwnerBackAndWhatItHitsAway()
    {
        var extinguisher = Equip<Extinguisher>(WeaponId.Extinguisher);
        Aim(1, 0.2f);
        // A kind 2 crate 2 units along the slightly raised aim.
        var crate = Crate(2, 2);
        Play.Wait(0.5f);
        var x = new[] { Pawn(0).Position.x, crate.Position.x };
        Host.Press(KeyCode.Mouse0);
        Play.Wait(0.5f);
        Assert.True(((ParticleEmitter)Build.Get(extinguisher, "Foam")).emit);
        Host.Release(KeyCode.Mouse0);
        // Both moved more than 0.3: the owner against the spray, the crate with it.
        Assert.True(Pawn(0).Position.x < x[0] - 0.3f && crate.Position.x > x[1] + 0.3f);
    }

    [Fact]
    public void AMeleeWeaponChopsTheGroundAndDamagesSharpEdgesCuttingDeeperAndBluntOnesKnockingFurther()
    {
        var katana = Equip<MeleeWeapon>(WeaponId.Katana);
        var ground = Ground;
        Aim(0, -1);
        Play.Key(KeyCode.Mouse0);
        // Swinging straight down removes more than 0.1 of ground area.
        Assert.True(Ground < ground - 0.1f);

        Aim(1, 0);
        Play.Wait(1);
        var crate = Crate(2, 1);
        var x = crate.Position.x;
        Play.Key(KeyCode.Mouse0);
        Play.Wait(0.3f);
        // Damage is divided by Power, so weapons of different Power compare per unit of power;
        // knock is how far the crate was pushed.
        var cut = (1 - crate.Health) / katana.Power;
        var knock = crate.Position.x - x;

        var inventory = Pawn(0).Inventory;
        inventory.Add(Actors.Create<Weapon>(WeaponId.BaseballBat));
        inventory.EquipLastAdded();
        Play.Wait(1);
        // Healing the crate and placing it 1 unit ahead again gives the bat the same start as the
        // katana.
        crate.ApplyHealing(1);
        x = Before(crate, 1).Position.x;
        Play.Key(KeyCode.Mouse0);
        Play.Wait(0.3f);
        // Less damage per unit of power than the katana, but the crate is pushed more than 0.1
        // further.
        Assert.True((1 - crate.Health) / inventory.CurrentWeapon.Power < cut);
        Assert.True(crate.Position.x - x > knock + 0.1f);
    }

    /// <summary>Starts the map with the spawn speeds and limit that the game settings give the crate spawner.</summary>
    private static Crate[] SpawnCrates(float seconds, float weapon, float ammo, float healing, int max = 10)
    {
        Play.Start("Hills");
        var settings = new GameSettings();
        settings.WeaponSpawnSpeed.Set(weapon);
        settings.AmmoSpawnSpeed.Set(ammo);
        settings.HealingSpawnSpeed.Set(healing);
        settings.MaxCrates.Set(max);
        // Speeds and limit are set on a fresh GameSettings before the spawner reads them.
        Play.Find<CrateSpawner>().UpdateSettings(settings);
        Play.Wait(seconds);
        // Only crates still alive are returned.
        return Object.FindObjectsOfType<Crate>().Where(c => c.IsAlive).ToArray();
    }

    [Fact]
    public void CratesOfEachKindAppearOverTimeAsTheSettingsSay()
    {
        // With weapon speed 1, ammo 0 and healing 0.25, nothing appears in the first 1.5 seconds.
        // After 20 seconds in all there are 5 to 10 weapon crates, 1 or 2 healing crates and no
        // ammo crates.
        Assert.Empty(SpawnCrates(1.5f, 1, 0, 0.25f));
        Play.Wait(18.5f);
        var crates = Object.FindObjectsOfType<Crate>();
        Assert.InRange(crates.Count(c => c is WeaponCrate), 5, 10);
        Assert.InRange(crates.Count(c => c is HealingCrate), 1, 2);
        Assert.DoesNotContain(crates, c => c is AmmoCrate);
    }

    [Fact]
    public void CratesOfAKindStopAtTheLimitAndComeAgainWhenOneIsGone()
    {
        // With a limit of 2 and only weapons on, exactly two exist after 20 seconds; killing one
        // brings a new one within 5 seconds.
        var weapons = SpawnCrates(20, 1, 0, 0, max: 2).OfType<WeaponCrate>().ToArray();
        Assert.Equal(2, weapons.Length);

        weapons[0].Kill();
        Play.Wait(5);
        Assert.Equal(2, Object.FindObjectsOfType<WeaponCrate>().Count(c => c.IsAlive));
    }

    [Fact]
    public void EachCrateGivesWhatItsKindGives()
    {
        var uzi = Equip<ShootingWeapon>(WeaponId.Uzi);
        var inventory = Pawn(0).Inventory;
        Hold(KeyCode.Mouse0, 0.5f);
        Play.Key(KeyCode.R);
        Play.Wait(1.5f);
        // Half a second of fire and a reload bring the reserve below 120, the amount kind 1
        // restores it to.
        Assert.True(uzi.Ammo < 120);
        Crate(1, 1.2f);
        Play.Key(KeyCode.E);
        Assert.Equal(120, uzi.Ammo);

        Pawn(0).ApplyDamage(0.5f);
        Crate(2, 1.2f);
        Play.Key(KeyCode.E);
        // Half the health is taken away and kind 2 restores it to InitialHealth.
        Assert.Equal(Pawn(0).InitialHealth, Pawn(0).Health);

        // The crate's private weapon id is read before pick-up and must match a carried weapon
        // after it.
        var id = (int)Build.Get(Crate(0, 1.2f), "_weaponId");
        Play.Key(KeyCode.E);
        Assert.Contains(inventory.Weapons, w => w.Id == id);

        var glock = Actors.Create<Weapon>(WeaponId.Glock);
        Pawn(1).Inventory.Add(glock);
        Pawn(1).Kill();
        // The killed bunny leaves exactly one InventoryCrate. Picking it up gives the same Glock
        // object.
        Before(Object.FindObjectsOfType<InventoryCrate>().Single(), 1.2f);
        Play.Key(KeyCode.E);
        Assert.Contains(glock, inventory.Weapons);
    }

    [Fact]
    public void ABunnyDropsNoWeaponWhoseProbabilityIsZero()
    {
        Play.Start("Hills");
        Play.Wait(2.5f);
        var glock = Actors.Create<Weapon>(WeaponId.Glock);
        Pawn(1).Inventory.Add(glock);

        Pawn(1).Kill();

        // Equipables must be exactly the added Glock; nothing else the bunny carried shows up in
        // the drop.
        Assert.Equal(new Equipable[] { glock }, Object.FindObjectsOfType<InventoryCrate>().Single().Equipables);
    }

    [Fact]
    public void AShotCrateExplodesAndAnAmmoCrateSpraysBulletsAsItDoes()
    {
        Equip<ShootingWeapon>(WeaponId.Barrett);
        var crate = Crate(1, 4);
        Play.Wait(0.5f);
        var trails = Object.FindObjectsOfType<BulletTrailFX>().Length;

        Play.Key(KeyCode.Mouse0);
        Host.Step(3);

        Assert.False(crate.IsAlive);
        // The explosion effect lies within 0.5 of where the crate was.
        Assert.Contains(Object.FindObjectsOfType<ExplosionFX>(), fx => ((Vector2)fx.transform.position - crate.Position).magnitude < 0.5f);
        Assert.True(Object.FindObjectsOfType<BulletTrailFX>().Length >= trails + 1 + 10); // the shot's trail and the crate's ten bullets
    }

    [Fact]
    public void AWeaponProbabilitiesFileInTheDataFolderChangesWhichWeaponsTheCratesGive()
    {
        Play.Start("Hills");
        var file = Path.Combine(Application.persistentDataPath, "WeaponProbabilities.json");
        // The defaults file next to the data file weights GrenadeLauncher at 1.0. Writing only
        // Bazooka to the data file and restarting must make every weapon crate hold a Bazooka.
        Assert.Contains("\"GrenadeLauncher\": 1.0", File.ReadAllText(file.Replace(".json", ".defaults.json")));
        File.WriteAllText(file, "{ \"Bazooka\": 2 }");

        Play.Restart("Hills");
        Play.Wait(2.5f);
        // Ten kind 0 crates at the same spot on the aim, so a single E press picks at least one
        // up.
        var crates = Enumerable.Range(0, 10).Select(i => Crate(0, 1.2f)).ToArray();
        Play.Key(KeyCode.E);

        Assert.All(crates, c => Assert.Equal(WeaponId.Bazooka, (int)Build.Get(c, "_weaponId")));
        Assert.Contains(Pawn(0).Inventory.Weapons, w => w is Bazooka);
    }
}
