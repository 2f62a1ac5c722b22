using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Actors on the map: falling, shots, explosions, the stage's bounds and the pools.</summary>
public class ActorTests
{
    private static ActorCollection Actors
    {
        get { return Play.Find<CollectionManager>().ActorCollection; }
    }

    private static void StartMap()
    {
        Play.Start("Hills");
        Host.Step();
    }

    private static Crate Drop(Vector2 at, int id = 2)
    {
        var crate = Actors.Create<Crate>(id);
        crate.CrateSpawner = Play.Find<CrateSpawner>();
        crate.CrateId = id;
        crate.Position = at;
        crate.OnSpawn();
        return crate;
    }

    private static void Shoot(PhysicActor owner, Vector2 from, Vector2 direction, float power, float penetration = 0)
    {
        Play.Find<DestructionManager>().Apply(new RayShot
        {
            EventTime = Time.time, Owner = owner, Ray = new Ray2D(from, direction),
            Range = 20, Power = power, Penetration = penetration,
        });
    }

    [Fact]
    public void AnActorFallsAndComesToRestOnTheGround()
    {
        StartMap();
        var dropped = Drop(new Vector2(30, 45));
        var thrown = Drop(new Vector2(60, 40));
        thrown.GetComponent<Rigidbody2D>().velocity = new Vector2(0, -40);
        Play.Wait(3);
        Assert.InRange(dropped.Position.y, 28.5f, 29.2f);
        Assert.InRange(thrown.Position.y, 16.5f, 18);
        Assert.True(Physics2D.Raycast(thrown.Position, Vector2.down, 3, 1 << LayerMask.NameToLayer("Terrain Raycast")));
        Assert.True(dropped.Velocity.magnitude < 0.05f && thrown.Velocity.magnitude < 0.05f);
    }

    [Fact]
    public void AShotHitsTheFirstActorOnItsLineAndBouncesOffIt()
    {
        StartMap();
        var shooter = Drop(new Vector2(36, 45));
        var target = Drop(new Vector2(40, 45));
        var behindTarget = Drop(new Vector2(44, 45));
        Host.Step();

        Shoot(shooter, shooter.Position, Vector2.right, 0.3f);
        Host.Step(5);

        Assert.True(target.Health < 1);
        Assert.Equal(1, behindTarget.Health);
        Assert.True(shooter.Health < 1);
        Assert.True(target.Velocity.x > 0.05f);
        Assert.NotEmpty(Object.FindObjectsOfType<HitParticles>());
        Assert.NotEmpty(Object.FindObjectsOfType<BulletTrailFX>());
    }

    [Fact]
    public void AfterTheBounceLimitAShotStops()
    {
        StartMap();
        Build.Set(Play.Find<PhysicManager>(), "MaxBounces", 0);
        var shooter = Drop(new Vector2(36, 45));
        var target = Drop(new Vector2(40, 45));
        Host.Step();

        Shoot(shooter, shooter.Position, Vector2.right, 0.3f);

        Assert.True(target.Health < 1);
        Assert.Equal(1, shooter.Health);
    }

    [Fact]
    public void AShotGoesThroughGroundAsFarAsItsPenetrationAllowsAndPerforatesIt()
    {
        StartMap();
        var onLedge = Drop(new Vector2(80, 43));
        var shooter = Drop(new Vector2(80, 37.5f));
        Play.Wait(1);

        Shoot(shooter, new Vector2(80, 38.5f), Vector2.up, 0.3f, penetration: 0);
        Assert.Equal(1, onLedge.Health);
        Assert.Contains(Object.FindObjectsOfType<HitParticles>(), fx => (fx.transform.position - new Vector3(80, 40)).magnitude < 1);

        Shoot(shooter, new Vector2(80, 38.5f), Vector2.up, 0.3f, penetration: 5);
        Assert.True(onLedge.Health < 1);
    }

    [Fact]
    public void AnExplosionCarvesTheGroundAndDamagesActorsByDistanceButNotBehindGround()
    {
        StartMap();
        var near = Drop(new Vector2(79, 43));
        var far = Drop(new Vector2(75.5f, 43));
        var outOfReach = Drop(new Vector2(71.5f, 43));
        var below = Drop(new Vector2(78, 38.8f));
        below.GetComponent<Rigidbody2D>().isKinematic = true;
        Play.Wait(1.5f);
        var ground = Play.Find<Terrain2D>().Layers[0].GroundGrid.Grounds.Cast<Ground>().Sum(g => g.Polygons.Sum(p => p.Area));

        Play.Find<DestructionManager>().Apply(new Explosion { EventTime = Time.time, Position = new Vector2(78, 42.5f), Power = 2, GroundAmount = 2 });

        Assert.True(Play.Find<Terrain2D>().Layers[0].GroundGrid.Grounds.Cast<Ground>().Sum(g => g.Polygons.Sum(p => p.Area)) < ground - 1);
        Assert.True(near.Health < far.Health && far.Health < 1);
        Assert.Equal(1, outOfReach.Health);
        Assert.Equal(1, below.Health);
    }

    [Fact]
    public void AnActorLeavingTheStageDiesAndComesBackFromItsQueueAlive()
    {
        StartMap();
        var crate = Drop(new Vector2(30, 45));
        Host.Step(2);
        crate.Position = new Vector2(-40, 45);
        Host.Step(3);
        Assert.False(crate.IsAlive);
        Assert.False(crate.gameObject.activeSelf);

        var again = Enumerable.Range(0, 4).Select(i => Actors.Create<Crate>(2, true)).Single(c => c == crate);
        Assert.True(again.IsAlive);
        Assert.Equal(again.InitialHealth, again.Health);
        Assert.Equal(2, again.Id);
        Assert.Equal("Healing Crate", again.PublicName);
    }

    [Fact]
    public void AnEmptyQueueMakesNewActors()
    {
        StartMap();
        var crates = Enumerable.Range(0, 6).Select(i => Drop(new Vector2(20 + 3 * i, 45))).ToArray();
        Assert.Equal(6, crates.Distinct().Count());
        Assert.All(crates, c => Assert.True(c.IsAlive && c.Id == 2));
    }

    [Fact]
    public void TwoCratesDroppedAtOnePointEndApart()
    {
        StartMap();
        var first = Drop(new Vector2(30, 45));
        var second = Drop(new Vector2(30, 45));
        Play.Wait(3);
        Assert.True(Vector2.Distance(first.Position, second.Position) > 0.75f);
    }
}
