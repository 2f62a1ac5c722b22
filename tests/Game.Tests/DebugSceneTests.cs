using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DebugSceneTests
{
    private static string CastleText()
    {
        Play.Start("Procedural Generation", splash: false);
        Host.Step(3);
        return GameObject.Find("Debug View").GetComponent<Text>().text;
    }

    [Fact]
    public void TheProcGenScenePrintsTheSameCastleForItsSeedAndBuildsTheTerrainCurve()
    {
        var text = CastleText();
        // The printout opens with the fixed seed, so the same seed must print the same castle.
        Assert.StartsWith("SEED = " + DebugScenes.Seed, text);
        foreach (var part in new[] { "Background:", "Foreground:", "^", "~", "*", "`" })
            Assert.Contains(part, text);
        // The text must not change over later frames, nor when the scene restarts.
        Host.Step(10);
        Assert.Equal(text, GameObject.Find("Debug View").GetComponent<Text>().text);
        Assert.Equal(text, CastleText());

        var line = GameObject.Find("Terrain").GetComponent<LineRenderer>();
        var points = Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray();
        Assert.True(points.Length > 100);
        // The curve must reach at least 25 along x and 8 along y on both sides of the origin.
        Assert.True(points.Max(p => p.x) >= 25 && points.Min(p => p.x) <= -25 && points.Max(p => p.y) >= 8 && points.Min(p => p.y) <= -8);
    }

    [Fact]
    public void ADeformStepPushesItsTargetBetweenTheMinimumAndMaximumDistance()
    {
        for (ulong seed = 1; seed <= 20; seed++)
        {
            var curve = new DeformedEllipseTerrain(new PcgRandom(seed, 1), 25, 8, 1, 1, 2, false, true, false).Curve;
            // The cyan debug points are taken as the control points before the deform, so this is
            // the largest push.
            var moved = curve.Control.Zip(curve.Debug[Color.cyan], (p, o) => (p - o).magnitude).Max();
            Assert.InRange(moved, 2 * 1f, 2 * 2f); // the target gets twice the push
        }
    }

    [Fact]
    public void DraggingNearAControlPointMovesItAndTheCurveFollows()
    {
        Play.Start("Vertex Tool", splash: false);
        Host.Step(2);
        var line = Play.Find<CurveDebugRenderer>().GetComponent<LineRenderer>();
        // A point halfway along the curve, checked after the drag to show that only the nearby
        // part moved.
        var far = line.GetPosition(line.positionCount / 2);
        Assert.True((line.GetPosition(0) - new Vector3(5, 0)).magnitude < 1e-4f);

        Host.SetMouse(new Vector2(940, 360)); // (5, 0) in the world: 720 pixels span 12 units
        Host.Step();
        Host.Press(KeyCode.Mouse0);
        Host.Step();
        // The drag runs from (940, 360) to (1060, 440): 120 by 80 pixels, or 2 by 4/3 units at 60
        // pixels a unit.
        Host.SetMouse(new Vector2(1000, 400));
        Host.Step();
        Host.SetMouse(new Vector2(1060, 440));
        Host.Step();
        Host.Release(KeyCode.Mouse0);
        Host.Step();
        // The mouse moves after the release, and that move must not drag the point further.
        Host.SetMouse(new Vector2(640, 360));
        Host.Step(2);

        // the nearest vertex takes the drag's (2, 4/3) divided by 1.25
        Assert.True((line.GetPosition(0) - new Vector3(6.6f, 1.0667f)).magnitude < 1e-3f);
        Assert.Equal(far, line.GetPosition(line.positionCount / 2));
    }

    private static Castle MakeCastle(ulong seed, float windows, float enemies, int interiorWidth = 10)
    {
        // The ranges ask for widths of 1 to 3 and 1 to 2, below the minimums the castle applies.
        var p = new Castle.Params
        {
            TowerSegmentWidthRange = new GenRange(1, 3),
            TowerSegmentsRange = new GenRange(5, 5),
            InteriorWidthRange = new GenRange(interiorWidth, interiorWidth),
            ConnectorWidthRange = new GenRange(1, 2),
            TowerWindowChance = windows,
            TowerEnemyChance = enemies
        };
        return new Castle(p, new PcgRandom(seed, 0));
    }

    private static int Count(Castle castle, Castle.Layer layer, System.Func<CastleBlock, bool> match)
    {
        var n = 0;
        for (var x = 0; x < castle.Width; x++)
            for (var y = 0; y < castle.Height; y++)
                if (match(castle[layer][x, y])) n++;
        return n;
    }

    /// <summary>Tower air in the towers' outer walls, between the ground floor and the top.</summary>
    private static int WindowCells(Castle castle)
    {
        var p = castle.Parameters;
        // The right tower's left edge. The window columns are two wall columns at each side of a
        // tower box.
        var right = p.TowerBoxWidth + p.ConnectorWidth * 2 + p.InteriorBoxWidth - 4;
        var walls = new[] { 2, 3, p.TowerBoxWidth - 4, p.TowerBoxWidth - 3 };
        // Rows from 4 up to TowerBoxHeight - 3: above the ground floor and below the top.
        return walls.Concat(walls.Select(x => right + x)).Sum(x => Enumerable.Range(4, p.TowerBoxHeight - 6)
            .Count(y => castle[Castle.Layer.Foreground][x, y].ThisCategory == CastleBlock.Category.Tower && castle[Castle.Layer.Foreground][x, y].ThisType == CastleBlock.Type.Air));
    }

    [Fact]
    public void TheCastleSizesComeFromTheRangesWithTheirMinimums()
    {
        var castle = MakeCastle(7, 0.75f, 0.55f);
        var p = castle.Parameters;
        // The widths come out as 7 and 4, not from 1 to 3 or 1 to 2, so the minimums win over the
        // ranges.
        Assert.Equal(7, p.TowerSegmentWidth);
        Assert.Equal(4, p.ConnectorWidth);
        Assert.Equal(5, p.TowerSegments);
        Assert.Equal(15, p.TowerHeight);
        Assert.Equal(p.Width, castle.Width);
        Assert.Equal(p.TowerBoxHeight, castle.Height);
        // Two connectors, each with three rows of air across its box.
        Assert.Equal(2 * p.ConnectorBoxWidth * 3, Count(castle, Castle.Layer.Foreground, b => b.ThisCategory == CastleBlock.Category.Connector && b.ThisType == CastleBlock.Type.Air));
    }

    [Fact]
    public void EveryTowerSegmentBelowTheTopTwoGetsAWindowAndASpawnerByChance()
    {
        var spawner = new System.Func<CastleBlock, bool>(b => b.ThisType == CastleBlock.Type.Spawner);
        var all = MakeCastle(7, 1, 1);
        // Five segments less the top two leave three per tower, and there are two towers: 6
        // spawners.
        Assert.Equal(2 * 3, Count(all, Castle.Layer.Items, spawner));
        // 2 towers × 3 segments × 5 air cells per window.
        Assert.Equal(2 * 3 * 5, WindowCells(all));

        var empty = MakeCastle(7, 1, 0);
        // An enemy chance of 0 leaves the windows but places no spawner.
        Assert.Equal(0, Count(empty, Castle.Layer.Items, spawner));
        Assert.Equal(2 * 3 * 5, WindowCells(empty));

        var none = MakeCastle(7, 0, 1);
        // With no windows there are no spawners, even at an enemy chance of 1.
        Assert.Equal(0, Count(none, Castle.Layer.Items, spawner));
        Assert.Equal(0, WindowCells(none));
    }

    [Fact]
    public void TheHallsBattlementsAreOneOrTwoColumnsApartWhateverItsWidth()
    {
        // An even and an odd hall width, so the gaps between battlements must absorb the odd
        // column.
        foreach (var width in new[] { 10, 11 })
        {
            var castle = MakeCastle(7, 0.75f, 0.55f, width);
            var p = castle.Parameters;
            var x0 = p.TowerBoxWidth + p.ConnectorWidth - 2;
            var top = Enumerable.Range(x0 - 1, p.InteriorBoxWidth + 2)
                .Where(x => castle[Castle.Layer.Foreground][x, p.InteriorBoxHeight].ThisType == CastleBlock.Type.WallBattlement).ToArray();
            Assert.Equal(x0 - 1, top.First());
            Assert.Equal(x0 + p.InteriorBoxWidth, top.Last());
            // Neighbouring battlements are 2 or 3 columns apart, so 1 or 2 empty columns lie
            // between them.
            Assert.All(top.Zip(top.Skip(1), (a, b) => b - a), d => Assert.InRange(d, 2, 3));
        }
    }
}

public class TesterTests
{
    [Fact]
    public void BunnyTesterGivesItsBunnyEveryWeaponOrTheListedOnesAndPhysicActorTesterRunsOnIt()
    {
        Play.Start("Hills");
        Host.Step();
        foreach (var tester in Resources.FindObjectsOfTypeAll<BunnyTester>())
        {
            // The Psycho tester gets every weapon; the others get only the Glock on top of their
            // starting two.
            if (tester.name.StartsWith("Psycho"))
                tester.FullMetalJacket = true;
            else
                tester.CustomWeaponIDs = new[] { WeaponId.Glock };
        }
        // Gives the bunnies time to spawn and the testers time to equip them.
        Play.Wait(2.5f);

        var pawns = Object.FindObjectsOfType<PlayerInfo>().OrderBy(p => p.PlayerNumber).Select(p => p.PawnController.Pawn).ToArray();
        Assert.Equal(Play.Find<CollectionManager>().ActorCollection.Count<Weapon>(), pawns[0].Inventory.Weapons.Count);
        Assert.Equal(new[] { WeaponId.Extinguisher, WeaponId.Pickaxe, WeaponId.Glock }, pawns[1].Inventory.Weapons.Select(w => w.Id));
        // The tester's private _actor must be the first player's pawn.
        Assert.Same(pawns[0], Build.Get(pawns[0].GetComponent<PhysicActorTester>(), "_actor"));
    }
}

public class TerrainDebuggerTests
{
    [Fact]
    public void TheTerrainDebuggerRecordsAClippingCallAndReportsAFailure()
    {
        Play.Start("Hills");
        Host.Step();
        var debugger = Play.Find<Terrain2DDebugger>();
        var hole = Play.Find<CollectionManager>().PolygonCollection.GetCircle(new Vector2(42.5f, 12.5f), 1.5f, true);
        Play.Find<Terrain2D>().Layers[0].GroundGrid.Clip(hole, Polygon.Operation.Intersection);
        // The debugger keeps the last clip polygon and its result.
        Assert.Same(hole, Build.Get(debugger, "_clip"));
        Assert.NotNull(Build.Get(debugger, "_result"));

        var logged = new System.Collections.Generic.List<string>();
        System.Action<LogType, string> log = (type, message) => logged.Add(message);
        Debug.Logged += log;
        // Setting the flag logs the result info at once, so the handler can be removed right
        // after.
        Terrain2DDebugger.FailureDetected = true;
        Debug.Logged -= log;
        Assert.Contains(logged, m => m.StartsWith("Result info - count: "));
    }
}
