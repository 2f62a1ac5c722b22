/*
 * Builds the game objects that the map scenes' effect and actor collections hold (effects,
 * projectiles, weapons, bunnies and crates), and sets the 2D layer collision matrix. Actor<T> is
 * the shared root for every actor: it creates the object, then sets its layer, mass, public name
 * and five sound sets. The per-kind helpers then add child parts through Part and Sprite and pass
 * named values to Build.Set. FX and Actors keep their results in static fields and build again
 * only when a field is null or its first entry reads as destroyed. Weapons take projectiles by
 * list index, so Actors builds the projectiles first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs the map scenes' collections hold, as the editor saved them. Art is blank; numbers are plain values.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Every SpriteRenderer made here shares this one sprite.
    /// </summary>
    private static readonly Sprite Blank = new Sprite { name = "Blank" };

    /// <summary>
    /// Turns a layer name into its index through LayerMask.NameToLayer, which gives -1 for a name
    /// the project does not define.
    /// </summary>
    private static int Layer(string name)
    {
        return LayerMask.NameToLayer(name);
    }

    /// <summary>The project's physics settings: which layers collide (the rest only answer queries).</summary>
    public static void CollisionMatrix()
    {
        // These are the only layers that may collide. Any pair with a layer outside this list is
        // ignored.
        var solid = new[] { "Default", "Ignore Raycast", "Terrain Overlap", "Actor Overlap", "Ragdoll", "Projectile", "Interactive" };
        // Each ordered pair of the 32 layers is visited, so (a, b) and (b, a) both get the same
        // value. An unnamed layer gives an empty name, which is not in the list, so every pair
        // that includes it is ignored.
        for (var a = 0; a < 32; a++)
            for (var b = 0; b < 32; b++)
                Physics2D.IgnoreLayerCollision(a, b, Array.IndexOf(solid, LayerMask.LayerToName(a)) < 0 || Array.IndexOf(solid, LayerMask.LayerToName(b)) < 0);
        // These exceptions among the solid layers must come after the loop, or the loop would turn
        // them back on. Ragdoll limbs pass through actor overlap colliders, and projectiles pass
        // through ragdolls, overlap colliders and each other.
        Physics2D.IgnoreLayerCollision(Layer("Ragdoll"), Layer("Actor Overlap"));
        Physics2D.IgnoreLayerCollision(Layer("Projectile"), Layer("Ragdoll"));
        Physics2D.IgnoreLayerCollision(Layer("Projectile"), Layer("Actor Overlap"));
        Physics2D.IgnoreLayerCollision(Layer("Projectile"), Layer("Projectile"));
    }

    /// <summary>
    /// Creates a named child that carries the given components and places it at local (x, y) with z
    /// 0. Every sub-object below is built with this.
    /// </summary>
    public static GameObject Part(string name, Transform parent, float x = 0, float y = 0, params Type[] components)
    {
        var go = Build.Object(name, parent, components);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    /// <summary>
    /// Adds a child with a SpriteRenderer that shows the shared Blank sprite.
    /// </summary>
    private static GameObject Sprite(string name, Transform parent, float x = 0, float y = 0)
    {
        var go = Part(name, parent, x, y, typeof(SpriteRenderer));
        go.GetComponent<SpriteRenderer>().sprite = Blank;
        return go;
    }

    /// <summary>An actor's own audio emitter: a child, since emitters place themselves where the listener hears them.</summary>
    private static AudioEmitter Emitter(Transform parent, string name = "Audio")
    {
        // Returns the component itself, so callers can store the emitter in a field.
        return Part(name, parent, 0, 0, typeof(AudioEmitter)).GetComponent<AudioEmitter>();
    }

    /// <summary>
    /// Makes a SoundSet whose "Sounds" holds a single sound of the given name.
    /// </summary>
    private static SoundSet Sounds(string name)
    {
        var set = new SoundSet();
        Build.Set(set, "Sounds", new[] { Build.Sound(name) });
        return set;
    }

    /// <summary>
    /// Creates a parentless root that carries T. The next lines read a Rigidbody2D from it, so that
    /// body must exist once Build.Object returns. Sound set names join the actor and field names,
    /// as in "Glock CrushedSounds".
    /// </summary>
    private static T Actor<T>(string name, string layer, float mass) where T : PhysicActor
    {
        var go = Build.Object(name, null, typeof(T));
        go.layer = Layer(layer);
        go.GetComponent<Rigidbody2D>().mass = mass;
        var actor = go.GetComponent<T>();
        Build.Set(actor, "_publicName", name);
        foreach (var sounds in new[] { "CrushedSounds", "SharpHitSounds", "BluntHitSounds", "ShotHitSounds", "CollisionSounds" })
            Build.Set(actor, sounds, Sounds(name + " " + sounds));
        return actor;
    }

    #region FX

    /// <summary>
    /// Keyed by the FXCollection member each effect is assigned to.
    /// </summary>
    private static Dictionary<string, FX> _effects;
    /// <summary>
    /// These four lists are built together and shared by every scene's ActorCollection.
    /// </summary>
    private static List<Projectile> _projectiles;
    private static List<Weapon> _weapons;
    private static List<Bunny> _bunnies;
    private static List<Crate> _crates;

    /// <summary>The effects' prefabs in a scene's collection; like all prefabs, built once and kept until the engine resets.</summary>
    public static void FX(FXCollection fx)
    {
        // The cache is null on the first call. Afterwards, UnityEngine.Object's bool conversion is
        // false once the first effect is destroyed, which triggers a fresh build. First() is safe
        // here because the dictionary always holds eight entries.
        if (_effects == null || !_effects.Values.First())
            _effects = Host.Prefab(() => new Dictionary<string, FX>
            {
                { "BulletTrailPrefab", Effect<BulletTrailFX>("Bullet Trail", 0.2f, typeof(LineRenderer)) },
                { "HitParticlesPrefab", Effect<HitParticles>("Hit Particles", 0.5f) },
                { "LightningArcPrefab", Effect<LightningArc>("Lightning Arc", 0, typeof(LineRenderer)) },
                { "ExplosionFXPrefab", Build.Set(Effect<ExplosionFX>("Explosion", 0.6f), "Sound", Build.Sound("Explosion", 1)) },
                { "SoundFXPrefab", Effect<SoundFX>("Sound", 1) },
                { "SpawnFXPrefab", Effect<SpawnFX>("Spawn", 0.5f) },
                { "WaterSplashFXPrefab", Effect<WaterSplashFX>("Water Splash", 0.5f) },
                { "BloodFXPrefab", Effect<BloodFX>("Blood", 1) },
            });
        // The values are assigned on every call, so each scene's collection points at the same
        // cached objects.
        foreach (var effect in _effects)
            Build.Set(fx, effect.Key, effect.Value);
    }

    /// <summary>The actors' prefabs in a scene's collection.</summary>
    public static void Actors(ActorCollection actors)
    {
        // Only the first bunny is checked, and all four lists are rebuilt together.
        if (_bunnies == null || !_bunnies[0])
        {
            // Projectiles come first because Weapons takes its launchers' projectiles from this
            // list.
            _projectiles = Projectiles();
            _weapons = Weapons(_projectiles);
            _bunnies = Bunnies();
            _crates = Crates();
        }
        Build.Set(actors, "ProjectilePrefabs", _projectiles);
        Build.Set(actors, "WeaponPrefabs", _weapons);
        Build.Set(actors, "BunnyPrefabs", _bunnies);
        Build.Set(actors, "CratePrefabs", _crates);
    }

    private static T Effect<T>(string name, float duration, params Type[] components) where T : FX
    {
        var go = Build.Object(name, null, components);
        Emitter(go.transform);
        Sprite("Sprite", go.transform);
        var fx = go.AddComponent<T>();
        Build.Set(fx, "Duration", duration);
        return fx;
    }

    #endregion

    #region Projectiles, weapons and crates

    /// <summary>Missile, grenade, contact grenade.</summary>
    private static List<Projectile> Projectiles()
    {
        // The order matters: index 0 missile, 1 grenade, 2 contact grenade, as Weapons reads them.
        return Host.Prefab(() => new List<Projectile>
        {
            Projectile<Missle>("Missle", 0, true),
            Projectile<Grenade>("Grenade", 3, false),
            Projectile<Grenade>("Contact Grenade", 0, true),
        });
    }

    /// <summary>
    /// A Projectile-layer actor of mass 0.5. The CircleCollider2D is fetched rather than added, so
    /// it must already be on the root. The grenade gets TimeFuse 3 with no contact fuse; the other
    /// two get TimeFuse 0 with a contact fuse.
    /// </summary>
    private static Projectile Projectile<T>(string name, float timeFuse, bool contactFuse) where T : Projectile
    {
        var projectile = Actor<T>(name, "Projectile", 0.5f);
        projectile.GetComponent<CircleCollider2D>().radius = 0.15f;
        Emitter(projectile.transform);
        Sprite("Sprite", projectile.transform);
        var trail = Part("Trail", projectile.transform, 0, 0, typeof(TrailRenderer)).GetComponent<TrailRenderer>();
        Build.Set(projectile, "Trail", trail);
        Build.Set(projectile, "TimeFuse", timeFuse);
        Build.Set(projectile, "ContactFuse", contactFuse);
        // Only the missile gets the trail a second time, under "TrailRenderer", plus its rocket
        // values.
        if (projectile is Missle)
        {
            Build.Set(projectile, "TrailRenderer", trail);
            Build.Set(projectile, "RocketEnergy", 800f);
            Build.Set(projectile, "AirSteeringForce", 1f);
            Build.Set(projectile, "AirLiftingForce", 10f);
        }
        return projectile;
    }

    /// <summary>A weapon for every id of WeaponId, of the class its name implies.</summary>
    private static List<Weapon> Weapons(List<Projectile> projectiles)
    {
        // Arguments read as Gun(name, power, cooldown, clip, ammo, range, accuracy, stability).
        // Bazooka fires projectiles[0], the missile. GrenadeLauncher fires the grenade, with the
        // contact grenade as its alternate.
        return Host.Prefab(() => new List<Weapon>
        {
            Melee("Pickaxe", MeleeWeapon.Edge.Sharp, 0.25f, 0.6f, 1f),
            Melee("Katana", MeleeWeapon.Edge.Sharp, 0.35f, 0.4f, 0.3f),
            Gun<Pistol>("Glock", 0.2f, 0.3f, 12, 48, 20, 0.9f, 0.8f),
            Gun<Pistol>("Colt911", 0.25f, 0.35f, 8, 40, 20, 0.9f, 0.8f),
            Gun<Pistol>("Magnum", 0.45f, 0.6f, 6, 24, 25, 0.95f, 0.6f),
            Gun<SubmachineGun>("Uzi", 0.1f, 0.08f, 30, 120, 15, 0.8f, 0.9f, auto: true),
            Gun<SubmachineGun>("Mp5", 0.12f, 0.09f, 30, 120, 18, 0.85f, 0.9f, auto: true),
            Shotgun("SawedOff", 1.2f, 0.8f, 2, 20, 6),
            Shotgun("PumpAction", 1.0f, 0.9f, 6, 30, 8),
            Gun<AssaultRifle>("M4", 0.18f, 0.1f, 30, 150, 30, 0.9f, 0.9f, auto: true),
            Gun<AssaultRifle>("Ak47", 0.22f, 0.12f, 30, 150, 30, 0.85f, 0.85f, auto: true),
            Gun<MachineGun>("M60", 0.2f, 0.08f, 100, 200, 30, 0.75f, 0.9f, auto: true),
            Gun<MachineGun>("Bren", 0.25f, 0.12f, 30, 150, 30, 0.8f, 0.85f, auto: true),
            Gun<SniperRifle>("R700", 0.8f, 1.2f, 5, 20, 60, 1, 0.5f, zoom: 10),
            Gun<SniperRifle>("Barrett", 1.2f, 1.5f, 10, 20, 80, 1, 0.4f, zoom: 12),
            Launcher<Bazooka>("Bazooka", 1.5f, 1.5f, 300, projectiles[0], null),
            Special<GravityGun>("GravityGun", 300, 500, 1),
            Melee("Longsword", MeleeWeapon.Edge.Sharp, 0.45f, 0.7f, 0.4f),
            Melee("Knife", MeleeWeapon.Edge.Sharp, 0.2f, 0.25f, 0.1f),
            Melee("BaseballBat", MeleeWeapon.Edge.Blunt, 0.3f, 0.5f, 0.2f),
            Melee("Hammer", MeleeWeapon.Edge.Blunt, 0.4f, 0.7f, 0.6f),
            Launcher<GrenadeLauncher>("GrenadeLauncher", 1f, 0.8f, 400, projectiles[1], projectiles[2]),
            Special<Extinguisher>("Extinguisher", 40, 40, 0),
        });
    }

    /// <summary>
    /// A Default-layer actor of mass 1 with a kinematic body. Its "Main" sprite sits at local x 0.3
    /// and carries an Animation that Shooting looks up by that name. Each anchor is wrapped in its
    /// own child; the support wrapper sits at x 0.4. The three sounds are named "&lt;name&gt;
    /// EquipSound" and so on, each passed 0.2.
    /// </summary>
    private static T Weapon<T>(string name, float power, float cooldown) where T : Weapon
    {
        var weapon = Actor<T>(name, "Default", 1);
        weapon.GetComponent<Rigidbody2D>().isKinematic = true;
        Emitter(weapon.transform);
        var main = Sprite("Main", weapon.transform, 0.3f);
        main.AddComponent<Animation>();
        // The anchor is the inner object. Its wrapper is the one placed under the weapon.
        weapon.MainAnchor = Part("Main Anchor", Part("Main Wrapper", weapon.transform).transform).transform;
        weapon.SupportAnchor = Part("Support Anchor", Part("Support Wrapper", weapon.transform, 0.4f).transform).transform;
        weapon.Icon = new Sprite { name = name };
        weapon.Power = power;
        Build.Set(weapon, "WeaponMain", main.transform);
        Build.Set(weapon, "CooldownTime", cooldown);
        foreach (var sound in new[] { "EquipSound", "FireSound", "FireAltSound" })
            Build.Set(weapon, sound, Build.Sound(name + " " + sound, 0.2f));
        return weapon;
    }

    /// <summary>
    /// Melee weapons get Zoom 0, so a melee weapon never uses the default zoom.
    /// </summary>
    private static Weapon Melee(string name, MeleeWeapon.Edge edge, float power, float cooldown, float groundRemove)
    {
        var weapon = Weapon<MeleeWeapon>(name, power, cooldown);
        Build.Set(weapon, "EdgeType", edge);
        Build.Set(weapon, "GroundRemove", groundRemove);
        weapon.Zoom = 0;
        return weapon;
    }

    /// <summary>
    /// Builds on Weapon&lt;T&gt; and finds its "Main" child by name, so the two names must stay the
    /// same. The reload and action clips are each 1 long. "Barrel End" sits at x 0.5 under Main,
    /// 0.8 from the root in unscaled units. The muzzle flash is a child of the barrel end.
    /// </summary>
    private static T Shooting<T>(string name, float power, float cooldown, int clip, int ammo, float range) where T : ShootingWeapon
    {
        var weapon = Weapon<T>(name, power, cooldown);
        var main = weapon.transform.Find("Main");
        main.GetComponent<Animation>().Clips = new[]
        {
            new AnimationClip { name = name + " reload", length = 1 },
            new AnimationClip { name = name + " action", length = 1 },
        };
        var barrel = Part("Barrel End", main, 0.5f);
        Part("Muzzle Flash", barrel.transform, 0, 0, typeof(SpriteRenderer), typeof(MuzzleFlash));
        Build.Set(weapon, "BarrelEndAnchor", barrel.transform);
        Build.Set(weapon, "ClipCapacity", clip);
        Build.Set(weapon, "InitialAmmo", ammo);
        Build.Set(weapon, "Range", range);
        foreach (var sound in new[] { "FailSound", "ActionSound", "ReloadStartSound", "ReloadEndSound" })
            Build.Set(weapon, sound, Build.Sound(name + " " + sound, 0.2f));
        return weapon;
    }

    /// <summary>
    /// Penetration reuses power. Zoom defaults to Weapon.DefaultZoom unless given, as it is for the
    /// two sniper rifles (10 and 12).
    /// </summary>
    private static Weapon Gun<T>(string name, float power, float cooldown, int clip, int ammo, float range, float accuracy, float stability,
        bool auto = false, float zoom = global::Weapon.DefaultZoom) where T : RaytracingWeapon
    {
        var weapon = Shooting<T>(name, power, cooldown, clip, ammo, range);
        Build.Set(weapon, "FireMode", auto ? global::Weapon.Mode.Auto : global::Weapon.Mode.Single);
        Build.Set(weapon, "Penetration", power);
        Build.Set(weapon, "Accuracy", accuracy);
        Build.Set(weapon, "Stability", stability);
        weapon.Zoom = zoom;
        return weapon;
    }

    /// <summary>
    /// Every shotgun shares range 12, accuracy 0.5 and stability 0.7. For example, SawedOff gets a
    /// 2-round clip, 20 ammo and 6 shots per fire.
    /// </summary>
    private static Weapon Shotgun(string name, float power, float cooldown, int clip, int ammo, int shots)
    {
        var weapon = Gun<Shotgun>(name, power, cooldown, clip, ammo, 12, 0.5f, 0.7f);
        Build.Set(weapon, "ShotsPerFire", shots);
        Build.Set(weapon, "ProgressiveReload", true);
        return weapon;
    }

    /// <summary>
    /// Every launcher holds one round in the clip, with 6 ammo and range 30. Only the Bazooka gets
    /// a Laser line. Icons are set only when there is an alternate projectile, and they take the
    /// projectiles' names, such as "Grenade" and "Contact Grenade".
    /// </summary>
    private static Weapon Launcher<T>(string name, float power, float cooldown, float energy, Projectile projectile, Projectile alt) where T : LaunchingWeapon
    {
        var weapon = Shooting<T>(name, power, cooldown, 1, 6, 30);
        weapon.LaunchEnergy = energy;
        Build.Set(weapon, "ProjectilePrefab", projectile);
        if (weapon is Bazooka)
            Build.Set(weapon, "Laser", Part("Laser", weapon.transform, 0, 0, typeof(LineRenderer)).GetComponent<LineRenderer>());
        if (alt != null)
        {
            Build.Set(weapon, "ProjectileAltPrefab", alt);
            Build.Set(weapon, "ProjectileIcon", new Sprite { name = projectile.name });
            Build.Set(weapon, "ProjectileAltIcon", new Sprite { name = alt.name });
        }
        return weapon;
    }

    /// <summary>
    /// The cooldown is fixed at 0.1. The gravity gun's lightning arc starts inactive, and the
    /// extinguisher's foam emitter sits at x 0.5 like the arc.
    /// </summary>
    private static Weapon Special<T>(string name, float power, float powerAlt, float chargeTime) where T : SpecialWeapon
    {
        var weapon = Weapon<T>(name, power, 0.1f);
        weapon.PowerAlt = powerAlt;
        Build.Set(weapon, "ChargeTime", chargeTime);
        if (weapon is GravityGun)
            Build.Set(weapon, "LightningArc", Build.Inactive(Part("Lightning Arc", weapon.transform, 0.5f, 0, typeof(LineRenderer), typeof(LightningArc))).GetComponent<LightningArc>());
        if (weapon is Extinguisher)
            Build.Set(weapon, "Foam", Part("Foam", weapon.transform, 0.5f, 0, typeof(ParticleEmitter), typeof(ParticleRenderer)).GetComponent<ParticleEmitter>());
        return weapon;
    }

    /// <summary>In the order of CrateSpawner's crates: weapon, ammo, healing, utility, carrots, inventory.</summary>
    private static List<Crate> Crates()
    {
        return Host.Prefab(() => new List<Crate>
        {
            Crate<WeaponCrate>("Weapon Crate"),
            Crate<AmmoCrate>("Ammo Crate"),
            Crate<HealingCrate>("Healing Crate"),
            Crate<UtilityCrate>("Utility Crate"),
            Crate<CarrotsCrate>("Carrots Crate"),
            Crate<InventoryCrate>("Inventory Crate"),
        });
    }

    private static Crate Crate<T>(string name) where T : Crate
    {
        // Interactive layer with mass 1. The 0.8 by 0.8 box collider is added here, and the sprite
        // child is the Interpolated transform.
        var crate = Actor<T>(name, "Interactive", 1);
        crate.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        Emitter(crate.transform);
        crate.Interpolated = Sprite("Sprite", crate.transform).transform;
        Build.Set(crate, "TakeSound", Build.Sound(name + " Take"));
        return crate;
    }

    #endregion

    #region Bunnies

    /// <summary>The four bunnies the lobby names.</summary>
    private static List<Bunny> Bunnies()
    {
        // Arguments are (name, mass, run speed). Fatty is the heaviest at 3 and the slowest at
        // 3.5.
        return Host.Prefab(() => new List<Bunny>
        {
            Bunny("Psycho", 2, 4.5f),
            Bunny("Sharpy", 2, 4),
            Bunny("Fatty", 3, 3.5f),
            Bunny("Bunita", 1.8f, 4.2f),
        });
    }

    private static Bunny Bunny(string name, float mass, float runSpeed)
    {
        // BunnyVoice and BunnyBody are read with GetComponent, so they must already be on the
        // root. The root gets three emitters: "Audio", "Items" and "Voice".
        var bunny = Actor<Bunny>(name, "Default", mass);
        var root = bunny.transform;
        bunny.gameObject.AddComponent<BunnyTester>();
        bunny.gameObject.AddComponent<PhysicActorTester>();
        Emitter(root);
        bunny.ItemAudioEmitter = Emitter(root, "Items");
        Build.Set(bunny.GetComponent<BunnyVoice>(), "VoiceAudioEmitter", Emitter(root, "Voice"));
        foreach (var sounds in new[] { "TauntSounds", "GreedySounds", "PainSounds", "FearSounds", "DeathSounds", "BubbleSounds" })
            Build.Set(bunny.GetComponent<BunnyVoice>(), sounds, Sounds(name + " " + sounds));
        // The weapon slot sits 0.7 above the root's origin.
        Build.Set(bunny, "WeaponSlot", Part("Weapon Slot", root, 0, 0.7f).transform);
        Build.Set(bunny, "InventoryDropPosition", new Vector2(0.8f, 1));
        Build.Set(bunny, "Splash", SplashingActor.SplashType.Blood);
        Build.Set(bunny, "RunSpeed", runSpeed);
        Build.Set(bunny, "FlyAcceleration", 10f);
        Build.Set(bunny, "CenterOfMass", new Vector2(0, 0.6f));

        // A collider's layer is its own object's, so the feet object gets the Actor Overlap layer
        // as well as its parent. The feet circle has radius 0.4 and sits at y 0.4, so its bottom
        // touches the root's origin.
        var overlap = Part("Overlap Colliders", root);
        overlap.layer = Layer("Actor Overlap");
        var feet = Part("Feet", overlap.transform, 0, 0.4f, typeof(CircleCollider2D));
        feet.layer = overlap.layer;
        feet.GetComponent<CircleCollider2D>().radius = 0.4f;
        Build.Set(bunny, "OverlapColliders", overlap.transform);
        Build.Set(bunny, "GroundCollider", feet.GetComponent<CircleCollider2D>());

        // The hierarchy runs Interpolated, then Body Wrapper, then Body (y 0.5), which holds Torso
        // (0.2 above Body), Head (0.6) with its ears, the hands and Central. Feet hangs under the
        // wrapper.
        bunny.Interpolated = Part("Interpolated", root).transform;
        var wrapper = Part("Body Wrapper", bunny.Interpolated).transform;
        bunny.BodyWrapper = wrapper;
        var body = Sprite("Body", wrapper, 0, 0.5f).transform;
        var torso = Sprite("Torso", body, 0, 0.2f).transform;
        var head = Sprite("Head", body, 0, 0.6f).transform;
        var footParts = Part("Feet", wrapper).transform;
        // The keys are the names passed to Build.Set on BunnyBody.
        var parts = new Dictionary<string, Transform>
        {
            { "BodyWrapper", wrapper }, { "Body", body }, { "Torso", torso }, { "Head", head }, { "Feet", footParts },
            { "Ear1", Sprite("Ear 1", head, -0.1f, 0.3f).transform }, { "Ear2", Sprite("Ear 2", head, 0.1f, 0.3f).transform },
            { "Central", Part("Central", body, 0, 0.2f).transform }, { "HandsSlot", Part("Hands Slot", body, 0.2f, 0.2f).transform },
            { "HandMain", Sprite("Hand Main", body, 0.3f, 0.2f).transform }, { "HandSupport", Sprite("Hand Support", body, 0.1f, 0.2f).transform },
        };
        var bunnyBody = bunny.GetComponent<BunnyBody>();
        foreach (var part in parts)
            Build.Set(bunnyBody, part.Key, part.Value);
        // The front foot sits at x 0.1 and the back foot at -0.1, both under the shared Feet part.
        Build.Set(bunnyBody, "FrontFootAni", Foot("Front Foot", footParts, 0.1f));
        Build.Set(bunnyBody, "BackFootAni", Foot("Back Foot", footParts, -0.1f));
        Build.Set(bunnyBody, "FeetAudioEmitter", Emitter(footParts, "Feet Audio"));
        Build.Set(bunnyBody, "Ear1Length", 0.4f);
        Build.Set(bunnyBody, "Ear2Length", 0.4f);
        Build.Set(bunnyBody, "WalkSound", Build.Sound(name + " Walk"));
        Build.Set(bunnyBody, "JumpSound", Build.Sound(name + " Jump"));

        // The body limb (radius 0.35) is the main limb and follows the torso. The head limb
        // (radius 0.25) is hinged to it and gets DamageAbsorption 2.
        var limbs = Part("Ragdoll Limbs", root).transform;
        var main = Limb("Body Limb", limbs, torso, 0.35f, null);
        Build.Set(Limb("Head Limb", limbs, head, 0.25f, main), "DamageAbsorption", 2f);
        Build.Set(bunny, "RagdollLimbs", limbs);
        return bunny;
    }

    private static Animation Foot(string name, Transform feet, float x)
    {
        // Each foot is a sprite 0.05 up that holds four clips of 0.5. Jump clamps forever so it
        // holds its last frame; the other clips loop.
        var animation = Sprite(name, feet, x, 0.05f).AddComponent<Animation>();
        animation.Clips = new[] { "Idle", "Walk", "Jump", "Swim" }
            .Select(n => new AnimationClip { name = n, length = 0.5f, wrapMode = n == "Jump" ? WrapMode.ClampForever : WrapMode.Loop })
            .ToArray();
        return animation;
    }

    /// <summary>A ragdoll limb over a body part, joined to the main limb when it is not the main one.</summary>
    private static RagdollLimb Limb(string name, Transform limbs, Transform part, float radius, RagdollLimb main)
    {
        // The limb is built as a root, moved under the limbs container without keeping its world
        // position, and then placed in world space on its body part. This works because the parts
        // are already positioned by then.
        var limb = Actor<RagdollLimb>(name, "Ragdoll", 0.5f);
        limb.transform.SetParent(limbs, false);
        limb.transform.position = part.position;
        Build.Set(limb, "ReferenceBodyPart", part);
        Build.Set(limb, "Splash", SplashingActor.SplashType.Blood);
        var collider = Part("Collider", limb.transform, 0, 0, typeof(CircleCollider2D));
        // The collider child copies the limb's Ragdoll layer, so the collision matrix rules for
        // ragdolls apply to it.
        collider.layer = limb.gameObject.layer;
        collider.GetComponent<CircleCollider2D>().radius = radius;
        // Only the main limb gets an emitter. Every other limb is hinged to the main limb's body.
        if (main == null)
            Emitter(limb.transform);
        else
            limb.gameObject.AddComponent<HingeJoint2D>().connectedBody = main.GetComponent<Rigidbody2D>();
        return limb;
    }

    #endregion
}
