/*
 * Starts the Hills map and checks its destructible terrain: ground split into grid cells with
 * meshes and colliders, holes cut by RemoveGround, ground added by PasteGround, and colour read by
 * GetColor. Areas are measured by summing the polygon areas of a layer's grounds, optionally only
 * cells meeting a rectangle, and solidity by a physics overlap test on the terrain overlap layer.
 * Layer order 0 is the playable layer; order 1 is a depth layer, which each cut or paste changes
 * less than the playable one.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TerrainTests
{
    private static Terrain2D StartMap()
    {
        Play.Start("Hills");
        // One frame lets the map build its ground before it is read.
        Host.Step();
        return Play.Find<Terrain2D>();
    }

    private static float Area(Terrain2DLayer layer, Rect? within = null)
    {
        // With a rectangle, only grounds whose cell rectangle overlaps it count, and each counts
        // in full, not only the part inside.
        return layer.GroundGrid.Grounds.Cast<Ground>()
            .Where(g => within == null || within.Value.Overlaps(g.GroundRect))
            .Sum(g => g.Polygons.Sum(p => p.Area));
    }

    private static bool Solid(Vector2 point)
    {
        // The layer index becomes a bit mask with 1 << index, as Physics2D expects.
        return Physics2D.OverlapPoint(point, 1 << LayerMask.NameToLayer("Terrain Overlap"));
    }

    [Fact]
    public void StartingTheMapBuildsTheGroundInCells()
    {
        var terrain = StartMap();
        var playable = terrain.Layers.Single(l => l.Order == 0);
        // This cell has ground on this map.
        var cell = GameObject.Find("Ground_8_2").GetComponent<GroundDisplay>();
        Assert.True(cell.HasPolygons);
        var polygon = cell.GetComponentInChildren<PolygonColliders>();
        Assert.NotEmpty(polygon.GetComponent<MeshFilter>().mesh.triangles);
        Assert.NotEmpty(polygon.GetComponentInChildren<PolygonCollider2D>().points);
        Assert.NotEmpty(polygon.GetComponentInChildren<EdgeCollider2D>().points);
        Assert.Contains("Ground_8_2", Host.Dump());
        // The whole playable layer has between 3000 and 4500 square units.
        Assert.InRange(Area(playable), 3000, 4500);
        // Only the playable layer gets polygon colliders; the depth layer has none.
        Assert.Empty(terrain.transform.Find("Terrain Layer 1").GetComponentsInChildren<PolygonCollider2D>());
    }

    [Fact]
    public void RemoveGroundCarvesARoundHoleWhoseEdgeCollides()
    {
        var terrain = StartMap();
        var playable = terrain.Layers.Single(l => l.Order == 0);
        var depth = terrain.Layers.Single(l => l.Order == 1);
        float before = Area(playable), depthBefore = Area(depth);
        var displays = Object.FindObjectsOfType<PolygonDisplay>();
        // Meshes are taken before the cut to see which displays got new ones.
        var meshes = displays.Select(d => d.GetComponent<MeshFilter>().sharedMesh).ToArray();

        terrain.RemoveGround(new Vector2(42.5f, 12.5f), 1.5f, false);
        // A frame lets the displays rebuild.
        Host.Step();

        // A radius 1.5 circle has area π × 2.25 ≈ 7.07; the polygon edge may remove a little less,
        // down to 90% of that.
        Assert.InRange(before - Area(playable), 0.9f * Mathf.PI * 2.25f, Mathf.PI * 2.25f);
        // The depth layer loses some ground, but less than 90% of what the playable layer lost.
        Assert.InRange(depthBefore - Area(depth), 0.01f, 0.9f * (before - Area(playable)));
        Assert.False(Solid(new Vector2(42.5f, 12.5f)));
        var hit = Physics2D.Raycast(new Vector2(42.5f, 12.5f), Vector2.right, 5, 1 << LayerMask.NameToLayer("Terrain Raycast"));
        // A ray from the centre meets the hole's edge about one radius away, so the new edge has a
        // collider.
        Assert.InRange(hit.distance, 1.4f, 1.5f);
        // A display given a new polygon lets its old mesh go.
        var kept = displays.Zip(meshes, (d, m) => d.GetComponent<MeshFilter>().sharedMesh == m).ToArray();
        Assert.Contains(false, kept);
        // A replaced mesh compares equal to null in Unity once destroyed.
        Assert.All(meshes.Where((m, i) => !kept[i]), m => Assert.True(m == null));
    }

    [Fact]
    public void AHoleAcrossCellBordersIsCutInEveryCellItTouches()
    {
        var terrain = StartMap();
        var playable = terrain.Layers.Single(l => l.Order == 0);
        // Four 5 × 5 cells that meet at (45, 15), the centre of the hole.
        var cells = new[] { new Rect(40, 10, 5, 5), new Rect(45, 10, 5, 5), new Rect(40, 15, 5, 5), new Rect(45, 15, 5, 5) };
        // The inner 3 × 3 square of each cell overlaps only that cell, so each area is that cell's
        // own.
        var before = cells.Select(c => Area(playable, new Rect(c.x + 1, c.y + 1, 3, 3))).ToArray();

        terrain.RemoveGround(new Vector2(45, 15), 2, false);

        // Each cell holds a quarter of the radius 2 circle, π × 4 / 4 = π; a little less is
        // allowed for the polygon edge.
        for (var i = 0; i < cells.Length; i++)
            Assert.InRange(before[i] - Area(playable, new Rect(cells[i].x + 1, cells[i].y + 1, 3, 3)), 2.5f, Mathf.PI);
    }

    [Fact]
    public void ACutThroughTheLedgeLeavesTwoPiecesAndPastingJoinsThem()
    {
        var terrain = StartMap();
        var playable = terrain.Layers.Single(l => l.Order == 0);
        var depth = terrain.Layers.Single(l => l.Order == 1);
        Assert.True(Solid(new Vector2(80, 41)));

        // A radius 2 cut at (80, 41) clears the centre but not points 4 units to each side,
        // leaving ground on both sides of the gap.
        terrain.RemoveGround(new Vector2(80, 41), 2, false);
        Assert.True(Solid(new Vector2(76, 41)));
        Assert.False(Solid(new Vector2(80, 41)));
        Assert.True(Solid(new Vector2(84, 41)));

        float before = Area(playable), depthBefore = Area(depth);
        // Pasting a larger radius of 2.5 fills the gap; at most π × 6.25 ≈ 19.6 is added, and at
        // least 5.
        terrain.PasteGround(new Vector2(80, 41), 2.5f);
        Assert.True(Solid(new Vector2(80, 41)));
        var added = Area(playable) - before;
        Assert.InRange(added, 5, Mathf.PI * 6.25f);
        // The depth layer grows too, by less than 90% of the playable gain.
        Assert.InRange(Area(depth) - depthBefore, 0.01f, 0.9f * added);
    }

    [Fact]
    public void GetColorGivesTheGroundsColourUntilAPainterSprayChangesIt()
    {
        var terrain = StartMap();
        var point = new Vector2(30, 10);
        var ground = terrain.GetColor(point);
        // Untouched ground reads the base ground colour.
        Assert.Equal(new Color(0.45f, 0.3f, 0.15f), ground);

        // Spraying blood at the point makes its colour redder and less green.
        Play.Find<Terrain2DPainter>().SprayBlood(point, 0.5f);
        var blood = terrain.GetColor(point);
        Assert.True(blood.r > ground.r && blood.g < ground.g);
        // A point 2 units away, outside the 0.5 spray radius, keeps the ground colour.
        Assert.Equal(ground, terrain.GetColor(point + new Vector2(2, 0)));
    }
}
