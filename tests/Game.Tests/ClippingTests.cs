using System.Linq;
using UnityEngine;
using Xunit;

public class ClippingTests
{
    /// <summary>
    /// The subject for most cases: a 10 by 10 square at the origin, area 100, not inverted.
    /// </summary>
    private static readonly Polygon Square = PolygonFactory.Rectangle(new Rect(0, 0, 10, 10), false);

    private static Polygon Box(float x, float y, float w, float h, bool inverted = false)
    {
        return PolygonFactory.Rectangle(new Rect(x, y, w, h), inverted);
    }

    [Fact]
    public void AClockwiseCircleInsideCutsAHole()
    {
        var hole = PolygonFactory.Circle(new Vector2(5, 5), 2, 32, true);
        var result = Polygon.Clipping(Square, hole, Polygon.Operation.Intersection, null);
        Assert.Equal(2, result.Count);
        Assert.Single(result, p => p.Area > 0);
        // The hole comes back as a negative-area polygon whose area equals the circle's, which is
        // negative itself.
        Assert.Equal(hole.Area, result.Single(p => p.Area < 0).Area, 3);
    }

    [Fact]
    public void AHoleAcrossAnEdgeBitesIntoTheBorder()
    {
        var hole = PolygonFactory.Circle(new Vector2(10, 5), 2, 32, true);
        var result = Polygon.Clipping(Square, hole, Polygon.Operation.Intersection, null);
        var piece = Assert.Single(result);
        // Half the circle lies inside the square. A 32-gon of radius 2 has area about 12.49, so
        // the piece is about 100 - 6.24.
        Assert.Equal(100 + hole.Area / 2, piece.Area, 1);
        // (9.5, 5) is half a unit from the circle's centre, so it falls in the bite.
        Assert.False(piece.Contains(new Vector2(9.5f, 5)));
    }

    [Fact]
    public void AHoleCoveringAllLeavesNothingAndAMissLeavesTheSubject()
    {
        // Radius 20 reaches past the square's corners, about 7.07 from (5, 5).
        var cover = PolygonFactory.Circle(new Vector2(5, 5), 20, 32, true);
        Assert.Empty(Polygon.Clipping(Square, cover, Polygon.Operation.Intersection, null));

        var miss = PolygonFactory.Circle(new Vector2(30, 30), 2, 32, true);
        var result = Polygon.Clipping(Square, miss, Polygon.Operation.Intersection, null);
        Assert.Equal(100, Assert.Single(result).Area, 3);
    }

    [Fact]
    public void UnionOfDisjointPolygonsGivesBoth()
    {
        var result = Polygon.Clipping(Square, Box(20, 0, 5, 5), Polygon.Operation.Union, null);
        Assert.Equal(2, result.Count);
        Assert.All(result, p => Assert.True(p.Area > 0));
    }

    [Fact]
    public void UnionOfOverlappingPolygonsGivesOne()
    {
        var result = Polygon.Clipping(Square, Box(5, 5, 10, 10), Polygon.Operation.Union, null);
        // 100 + 100 less the 5 by 5 overlap gives 175.
        Assert.Equal(175, Assert.Single(result).Area, 3);
    }

    [Fact]
    public void AUnionThatEnclosesAGapMakesAMirrorHole()
    {
        var u = new Polygon(new[]
        {
            new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(8, 10),
            new Vector2(8, 2), new Vector2(2, 2), new Vector2(2, 10), new Vector2(0, 10),
        });
        // The box closes the U's gap at y 8 to 10, leaving the 6 by 6 pocket (x 2 to 8, y 2 to 8)
        // as a hole of area -36.
        var result = Polygon.Clipping(u, Box(-1, 8, 12, 4), Polygon.Operation.Union, null);
        Assert.Single(result, p => p.Area > 0);
        Assert.Equal(-36, result.Single(p => p.Area < 0).Area, 3);
    }

    [Fact]
    public void FlatteningJoinsAHoleToTheOuterEdgeItMeetsBeforeAnotherHole()
    {
        var u = new Polygon(new[]
        {
            new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(8, 10),
            new Vector2(8, 2), new Vector2(2, 2), new Vector2(2, 10), new Vector2(0, 10),
        });
        var flat = Assert.Single(FlattenPolygons.Flatten(new[] { u, Box(0.5f, 5, 1, 1, true), Box(8.5f, 4.5f, 1, 2, true) }.ToList()));
        var v = flat.Vertices;
        // No edge midpoint may lie in the U's opening, so no bridge to a hole crosses the gap
        // between the arms.
        Assert.DoesNotContain(Enumerable.Range(0, v.Length).Select(i => (v[i] + v[(i + 1) % v.Length]) / 2), m => m.x > 2 && m.x < 8 && m.y > 2);
    }
}
