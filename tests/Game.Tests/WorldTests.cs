/*
 * Checks how the maps behave around the players: water in Lagoon, blood and sound, gravity and the
 * attractor edge on Planet, moving platforms and the background layers. StartMap loads a map
 * directly, or through the main menu so its Settings object is found, and then waits 2.5 seconds.
 * Tests then move bunnies to fixed points such as Deep or PlanetCentre and step frames through
 * Play and Host. Drop makes a kind 2 crate at a given point for the gravity and damage checks.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The world of the maps: water and drowning, blood, the planet's gravity, platforms, the background and sound.</summary>
public class WorldTests
{
    /// <summary>
    /// Deep lies inside Lagoon's water, where a placed bunny is diving and a falling one splashes
    /// at y 25. PlanetCentre is the point that Planet's gravity pulls toward.
    /// </summary>
    private static readonly Vector2 Deep = new Vector2(75, 9), PlanetCentre = new Vector2(50, 50);

    private static PlayerInfo[] Players
    {
        // Sorted by PlayerNumber and rebuilt on every read, so index 0 is always the lowest player
        // number.
        get { return Object.FindObjectsOfType<PlayerInfo>().OrderBy(p => p.PlayerNumber).ToArray(); }
    }

    private static Bunny Pawn(int player)
    {
        return (Bunny)Players[player].PawnController.Pawn;
    }

    private static ActorCollection Actors
    {
        get { return Play.Find<CollectionManager>().ActorCollection; }
    }

    /// <summary>A map with one player per keyboard, started directly, or from the main menu to have the settings.</summary>
    private static Settings StartMap(string map, bool fromMenu = false)
    {
        Play.Start(fromMenu ? "Main Menu" : map, false);
        // Tests that use the returned settings pass true; without the menu, the result is whatever
        // Play.Find finds in the map alone.
        if (fromMenu)
            Host.LoadScene(map);
        Play.Wait(2.5f);
        return Play.Find<Settings>();
    }

    private static Crate Drop(Vector2 at)
    {
        var crate = Actors.Create<Crate>(2);
        crate.CrateSpawner = Play.Find<CrateSpawner>();
        crate.Position = at;
        // The position is set before OnSpawn, unlike the weapon tests' crates, which are moved
        // afterwards.
        crate.OnSpawn();
        return crate;
    }

    private static T[] Active<T>() where T : Object
    {
        // FindObjectsOfType returns only active loaded objects, so finished effects drop out of
        // the result.
        return Object.FindObjectsOfType<T>();
    }

    [Fact]
    public void InWaterABunnySwims()
    {
        StartMap("Lagoon");
        var bunny = Pawn(0);
        bunny.Position = Deep + new Vector2(0, 3);
        Host.Press(KeyCode.W);
        Play.Wait(1);
        Assert.Equal(3, bunny.WateredCount);
        Assert.Equal(MovingPawn.State.Swim, bunny.MoveState);
        // Three units above Deep with W held, the bunny swims up faster than 1.5 per second and
        // rises.
        Assert.True(bunny.Velocity.y > 1.5f && bunny.Position.y > Deep.y + 3);
    }

    [Fact]
    public void UnderWaterABunnysBreathRunsOutThenItDrownsLosesACarrotAndComesBackDry()
    {
        StartMap("Lagoon");
        var bunny = Pawn(0);
        // Breath time is cut to 2 seconds through the private field, so after one second the
        // breath should be roughly half gone.
        Build.Set(bunny, "DiveBreadthTime", 2f);
        bunny.Position = Deep;
        Play.Wait(1);
        Assert.True(bunny.Diving);
        Assert.InRange(bunny.Breadth, 0.3f, 0.7f);
        Play.Wait(2);
        Assert.InRange(bunny.Health, 0.25f, 0.99f);
        Play.Wait(2);
        // Health drops once breath is out, and 5 seconds in the bunny is dead.
        Assert.False(bunny.IsAlive);
        // Drowning costs the player a kill as well as adding a death.
        Assert.Equal(-1, Players[0].KillCount);
        Assert.Equal(1, Players[0].DeathCount);

        Play.Wait(2.5f);
        Assert.True(Pawn(0).IsAlive);
        // The respawned pawn is dry, with WateredCount 0.
        Assert.Equal(0, Pawn(0).WateredCount);

        // A bunny that no player controls drowns too.
        var left = Pawn(0);
        // Detaching the pawn from its controller leaves it in the water with no player.
        Players[0].PawnController.Pawn = null;
        Build.Set(left, "DiveBreadthTime", 2f);
        left.Position = Deep;
        Play.Wait(3.5f);
        // Below full health 3.5 seconds in, which is past its 2-second breath.
        Assert.True(left.Health < 1);
    }

    [Fact]
    public void AShotIntoWaterLosesPower()
    {
        StartMap("Lagoon");
        var onLand = Drop(new Vector2(20, 40));
        var inWater = Drop(new Vector2(80, 19));
        // The same downward ray of power 0.5, from 8 units above, hits a crate on land and a crate
        // in the water.
        foreach (var crate in new[] { onLand, inWater })
            Play.Find<DestructionManager>().Apply(new RayShot
            {
                EventTime = Time.time, Owner = Pawn(0), Ray = new Ray2D(crate.Position + new Vector2(0, 8), Vector2.down), Range = 20, Power = 0.5f,
            });
        Host.Step();
        // Damage in water must be 40 to 60 percent of the damage on land; a loss of 0.5 on land
        // allows 0.2 to 0.3.
        Assert.InRange(1 - inWater.Health, 0.4f * (1 - onLand.Health), 0.6f * (1 - onLand.Health));
    }

    [Fact]
    public void AWeaponThatCannotBeUsedUnderWaterDoesNotFireThere()
    {
        StartMap("Lagoon");
        var bunny = Pawn(0);
        var glock = (ShootingWeapon)Actors.Create<Weapon>(WeaponId.Glock);
        bunny.Inventory.Add(glock);
        bunny.Inventory.EquipLastAdded();
        bunny.Position = Deep;
        Play.Wait(1);
        // Ready, not usable underwater, and touching water.
        Assert.True(glock.Ready() && !glock.CanUseUnderwater && glock.WateredCount > 0);
        var clip = glock.ClipAmmo;
        Play.Key(KeyCode.Mouse0);
        Play.Wait(0.5f);
        // The press fired nothing: the clip is unchanged.
        Assert.Equal(clip, glock.ClipAmmo);
    }

    [Fact]
    public void HitsOnABunnySplashBloodThatPaintsTheGroundUnlessBloodIsOff()
    {
        var settings = StartMap("Hills", true);
        Pawn(1).Position = Pawn(0).Position + new Vector2(1.2f, 0.3f);
        // The mouse is moved to zero and then 200 pixels right, so the aim points right at the
        // opponent 1.2 away.
        Host.SetMouse(Vector2.zero);
        Host.Step();
        Host.SetMouse(new Vector2(200, 0));
        Play.Wait(0.5f);
        Host.Tap(KeyCode.Mouse0);
        // Waits up to 60 frames for blood to appear.
        for (var i = 0; i < 60 && Active<BloodFX>().Length == 0; i++)
            Host.Step();
        Assert.True(Pawn(1).Health < 1);
        Assert.NotEmpty(Active<BloodFX>());
        // Some ground display's paint texture must hold a pixel with red above 0.5 and green
        // exactly 0.
        Assert.Contains(Active<GroundDisplay>().Select(g => (Texture2D)g.GroundMaterial.GetTexture("_PaintTex")).Where(t => t != null),
            t => t.GetPixels().Any(c => c.r > 0.5f && c.g == 0));

        settings.Blood.Set(false);
        // The wait lets the first splash finish before the second shot, so an empty result shows
        // that no new blood was made.
        Play.Wait(1.5f);
        var health = Pawn(1).Health;
        Play.Key(KeyCode.Mouse0);
        Play.Wait(0.5f);
        Assert.True(Pawn(1).Health < health);
        Assert.Empty(Active<BloodFX>());
    }

    [Fact]
    public void OnThePlanetGravityPullsTowardItAndSpawnersPlaceBunniesUprightOnItAllAround()
    {
        StartMap("Planet");
        var crate = Drop(PlanetCentre + new Vector2(25, -25));
        var spawner = Play.Find<AroundPlanetSpawner>();
        var bunny = Pawn(0);
        foreach (var angle in new[] { 0, 90, 180, 270 })
        {
            // Spawn points lie 33 from the centre at four angles; angle 90 gives (50, 83).
            spawner.Spawn(bunny, PlanetCentre + (Vector2)(Quaternion.Euler(0, 0, angle) * new Vector3(33, 0)));
            Play.Wait(0.5f);
            var radial = bunny.Position - PlanetCentre;
            Assert.InRange(radial.magnitude, 25, 31);
            // Each bunny ends 25 to 31 from the centre, with up along the outward radial and at
            // rest.
            Assert.True(Vector2.Dot(bunny.transform.up, radial.normalized) > 0.99f);
            Assert.True(bunny.Velocity.magnitude < 0.1f);
        }
        // The crate dropped at (75, 25), about 35.4 from the centre, fell into the same band.
        Assert.InRange((crate.Position - PlanetCentre).magnitude, 25, 31);

        // Projecting on the ground leaves an actor that ignores overlap as it was.
        var layer = bunny.gameObject.layer;
        bunny.IgnoreOverlap = true;
        Vector2 ground;
        Assert.True(bunny.ProjectOnGround(10, out ground) && bunny.IgnoreOverlap);
        bunny.IgnoreOverlap = false;
        // Turning IgnoreOverlap off afterwards restores the layer the bunny had before.
        Assert.Equal(layer, bunny.gameObject.layer);
    }

    [Fact]
    public void APlatformMovesBetweenItsEndsAndCarriesWhatStandsOnIt()
    {
        StartMap("Lagoon");
        // The rightmost platform.
        var platform = Active<Platform>().OrderBy(p => p.Position.x).Last();
        var bunny = Pawn(1);
        bunny.Position = platform.Position + new Vector2(0, 0.3f);
        Play.Wait(6.5f);
        Assert.Equal(46.5f, platform.Position.y, 2);
        Assert.Equal(122, platform.Position.x, 2);
        // After 6.5 seconds the platform is at (122, 46.5) to two decimals, with the bunny 0.1 to
        // 0.5 above it.
        Assert.InRange(bunny.Position.y - platform.Position.y, 0.1f, 0.5f);

        Play.Wait(3);
        Assert.InRange(platform.Position.y, 36, 45);
        Assert.True(platform.Velocity.y < -1);
        // Three seconds later it moves down faster than 1, between y 36 and 45, still carrying the
        // bunny.
        Assert.InRange(bunny.Position.y - platform.Position.y, 0.1f, 0.5f);
    }

    [Fact]
    public void TheBackgroundsLayersMoveWithEachPlayersCameraAtTheirDistance()
    {
        StartMap("Hills");
        var layers = Play.Find<SceneBackground>().Layers;
        var displays = Active<BackgroundDisplay>();
        // One display for each of the two players' views.
        Assert.Equal(2, displays.Length);
        foreach (var display in displays)
        {
            var camera = display.GetComponentInParent<PlayerView>().SplitCamera.Position;
            var tiles = display.GetComponentsInChildren<BackgroundTile>();
            // Every display holds tiles of layers 0, 1 and 2.
            Assert.Equal(new[] { 0, 1, 2 }, tiles.Select(t => t.LayerId).Distinct().OrderBy(i => i));
            foreach (var tile in tiles)
            {
                var layer = layers[tile.LayerId];
                // Removes the parallax shift, Distance times camera x, and adds the layer Origin.
                // The result must be a whole multiple of TileSize to 3 decimals; with TileSize 10
                // it would be values such as 30 or -20.
                var x = tile.transform.position.x - layer.Distance * camera.x + layer.Origin.x;
                Assert.Equal(Mathf.Round(x / layer.TileSize) * layer.TileSize, x, 3);
            }
        }
    }

    [Fact]
    public void MusicLoopsApartFromTheEffectsVolume()
    {
        StartMap("Lagoon", true);
        var music = Play.Find<AudioManager>().GetComponent<AudioSource>();
        // Music plays in a loop and ignores the listener volume that effects follow.
        Assert.True(music.isPlaying && music.loop && music.ignoreListenerVolume);
    }

    [Fact]
    public void EffectsPlayFromWhereTheyHappenRelativeToTheNearestPlayersCamera()
    {
        StartMap("Hills", true);
        var feet = Pawn(1).GetComponentsInChildren<AudioEmitter>().Single(e => e.name == "Feet Audio");
        Host.Press(KeyCode.UpArrow);
        // Waits up to 10 frames for the feet emitter to play a clip ending in Jump.
        for (var i = 0; i < 10 && !feet.AudioSource.History.Any(p => p.Clip.name.EndsWith("Jump")); i++)
            Host.Step();
        Assert.EndsWith("Jump", feet.AudioSource.History.Last().Clip.name);
        Assert.False(feet.AudioSource.ignoreListenerVolume);
        var camera = Players[1].PlayerView.SplitCamera.Position;
        // The emitter's offset from its parent plus the player's camera position is zero to one
        // decimal, so the offset equals minus the camera position.
        Assert.Equal(0, ((Vector2)(feet.transform.position - feet.transform.parent.position) + camera).magnitude, 1);
    }

    [Fact]
    public void SoundsUnderWaterGoToTheUnderwaterGroup()
    {
        StartMap("Lagoon");
        var bunny = Pawn(0);
        var feet = bunny.GetComponentsInChildren<AudioEmitter>().Single(e => e.name == "Feet Audio");
        bunny.Position = Deep;
        Play.Wait(1);
        Host.Press(KeyCode.D);
        Play.Wait(0.5f);
        Assert.EndsWith("Walk", feet.AudioSource.History.Last().Clip.name);
        Assert.Equal(Play.Find<AudioManager>().UnderwaterAudio, feet.AudioSource.outputAudioMixerGroup);
        // The feet emitter and the bunny's own emitter both route to the underwater mixer group.
        Assert.Equal(Play.Find<AudioManager>().UnderwaterAudio, bunny.AudioEmitter.AudioSource.outputAudioMixerGroup);
    }

    [Fact]
    public void BreathRefillsAtTheSurface()
    {
        StartMap("Lagoon");
        var bunny = Pawn(0);
        bunny.Position = Deep + new Vector2(0, 9);
        Host.Press(KeyCode.W);
        Play.Wait(2);
        // Nine above Deep with W held, the bunny is still diving after 2 seconds with breath below
        // 0.9; after 2 more it has surfaced with breath back at exactly 1.
        Assert.True(bunny.Diving && bunny.Breadth < 0.9f);
        Play.Wait(2);
        Assert.False(bunny.Diving);
        Assert.Equal(1, bunny.Breadth);
    }

    [Fact]
    public void ABunnyFallingIntoWaterSplashesOnceAtTheSurface()
    {
        StartMap("Lagoon");
        var bunny = Pawn(0);
        bunny.Position = Deep + new Vector2(0, 20);
        // Twenty above Deep, waiting up to 120 frames for the first splash.
        for (var i = 0; i < 120 && Active<WaterSplashFX>().Length == 0; i++)
            Host.Step();
        var splash = Active<WaterSplashFX>().Single().transform.position;
        Assert.Equal(25, splash.y, 3);
        // The splash is at the surface, y 25, and within 0.5 of the bunny's x.
        Assert.InRange(splash.x, bunny.Position.x - 0.5f, bunny.Position.x + 0.5f);
        Host.Press(KeyCode.D);
        // Walking through the water for 60 frames never shows more than one splash, and none
        // remains at the end.
        for (var i = 0; i < 60; i++, Host.Step())
            Assert.True(Active<WaterSplashFX>().Length <= 1);
        Assert.Empty(Active<WaterSplashFX>());
    }

    [Fact]
    public void ABloodSplashNearAnotherOneMergesWithIt()
    {
        StartMap("Hills");
        var at = Pawn(0).Position;
        foreach (var offset in new[] { 0, 0.3f })
            Play.Find<SplashManager>().Apply(new BloodSplash { EventTime = Time.time, StartPosition = at + new Vector2(offset, 0), Amount = 1 });
        Host.Step();
        var blood = Active<BloodFX>().Single();
        // Two splashes 0.3 apart in the same frame leave one BloodFX, whose x scale is above twice
        // the square root of 0.12, about 0.69.
        Assert.True(blood.transform.localScale.x > 2 * Mathf.Sqrt(0.1f * 1.2f));
    }

    [Fact]
    public void BeyondTheAttractorsEdgeNothingFalls()
    {
        StartMap("Planet");
        var outside = Drop(PlanetCentre + new Vector2(0, 61));
        var inside = Drop(PlanetCentre + new Vector2(0, 58));
        Play.Wait(1);
        Assert.Equal(PlanetCentre.y + 61, outside.Position.y, 3);
        // At 61 above the centre the crate stays put to 3 decimals; at 58 it falls more than 0.1
        // within a second.
        Assert.True(inside.Position.y < PlanetCentre.y + 57.9f);
    }
}
