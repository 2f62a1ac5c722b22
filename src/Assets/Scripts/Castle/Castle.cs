/*
 * Builds a procedurally sized castle as a three-layer block grid: a tower at each end, a walled
 * interior hall in the middle, and a short connector corridor between each tower and the hall. The
 * constructor first has Params draw concrete sizes from their ranges, because the map dimensions
 * are derived from them. It then allocates a map filled with outside air and stamps the pieces
 * through the layer indexer in this order: towers, interior, connectors. Later stamps overwrite
 * earlier ones where rectangles overlap. Window and enemy rolls draw from the same generator as
 * the sizes, so reordering steps changes the result for a given seed.
 */
using System.Linq;
using UnityEngine;

public class Castle
{
    /// <summary>
    /// Shared by Params.Generate and Chance, so every size and every window or enemy roll comes
    /// from this one sequence.
    /// </summary>
    private PcgRandom _rng;
    private ProcGenMap<CastleBlock> _map;

    /// <summary>
    /// Inspector-editable ranges and chances. Generate turns the ranges into the concrete ints
    /// below, and every layout size is recomputed from those ints on each read.
    /// </summary>
    [System.Serializable]
    public class Params
    {
        public GenRange TowerSegmentWidthRange = new GenRange(7, 16);
        public GenRange TowerSegmentsRange = new GenRange(5, 8);
        public GenRange InteriorWidthRange = new GenRange(10, 20);
        public GenRange InteriorRoomsRange = new GenRange(2, 6);
        public GenRange ConnectorWidthRange = new GenRange(4, 8);

        public float TowerWindowChance = 0.75f;
        public float TowerEnemyChance = 0.55f;
        public float InteriorEnemyChange = 0.35f;

        /// <summary>
        /// These stay zero until Generate runs, so the derived sizes below only make sense
        /// afterwards.
        /// </summary>
        public int TowerSegmentWidth { get; private set; }
        public int TowerSegments { get; private set; }
        public int InteriorWidth { get; private set; }
        public int InteriorRooms { get; private set; }
        public int ConnectorWidth { get; private set; }

        public int OuterWallWidth { get { return 2; } }
        public int TowerOuterCornerWidth { get { return 2; } }

        public int TowerSegmentHeight { get { return 3; } }
        /// <summary>
        /// Worked sizes for segment width 7 and 5 segments: TowerHeight is 15, TowerBoxWidth is 7 +
        /// 2 * 4 = 15, and TowerBoxHeight is 15 + 3 + 2 = 20.
        /// </summary>
        public int TowerHeight { get { return TowerSegments * TowerSegmentHeight; } }
        public int TowerBoxWidth { get { return TowerSegmentWidth + TowerOuterCornerWidth * 4; } }
        public int TowerBoxHeight { get { return TowerHeight + 3 + OuterWallWidth; } }

        /// <summary>
        /// With interior width 10 and the tower above, InteriorHeight is 11, InteriorBoxWidth is 16
        /// and InteriorBoxHeight is 13, so the hall's roof sits below the towers' tops.
        /// </summary>
        public int InteriorHeight { get { return TowerHeight - 4; } }
        public int InteriorBoxWidth { get { return InteriorWidth + OuterWallWidth * 3; } }
        public int InteriorBoxHeight { get { return InteriorHeight + OuterWallWidth; } }

        /// <summary>
        /// The passage height equals one tower segment (3), matching rows 1 to 3, which both the
        /// towers and the interior open for it. The box adds one wall row below and one above.
        /// </summary>
        public int ConnectorHeight { get { return TowerSegmentHeight; } }
        public int ConnectorBoxWidth { get { return ConnectorWidth; } }
        public int ConnectorBoxHeight { get { return ConnectorHeight + OuterWallWidth; } }

        /// <summary>
        /// The -4 removes the two columns each connector shares with its tower's box. With the
        /// example values, 15 + 4 + 16 + 4 + 15 - 4 = 50, which matches the right tower's start at
        /// 35 plus its width of 15.
        /// </summary>
        public int Width { get { return TowerBoxWidth + ConnectorBoxWidth + InteriorBoxWidth + ConnectorBoxWidth + TowerBoxWidth - 4; } }
        public int Height { get { return TowerBoxHeight; } }

        /// <summary>
        /// Must run before any size is read, and the call order fixes which random draw each range
        /// receives. Tower segment width is floored at 7 and connector width at 4, even if the
        /// configured range goes lower.
        /// </summary>
        public void Generate(PcgRandom rng)
        {
            TowerSegmentWidth = Mathf.Max(TowerSegmentWidthRange.Generate(rng), 7);
            TowerSegments = TowerSegmentsRange.Generate(rng);
            InteriorWidth = InteriorWidthRange.Generate(rng);
            InteriorRooms = InteriorRoomsRange.Generate(rng);
            ConnectorWidth = Mathf.Max(ConnectorWidthRange.Generate(rng), 4);
        }
    }

    /// <summary>
    /// Values double as map layer indices 0, 1 and 2, so their order defines the layer numbering
    /// and their count the number of layers.
    /// </summary>
    public enum Layer
    {
        Background,
        Foreground,
        Items
    }

    private enum Side
    {
        Left,
        Right
    }

    /// <summary>
    /// Wraps Side so that ! yields the opposite side. The implicit conversion lets GenerateTower
    /// take a plain Side and flip it once per segment.
    /// </summary>
    private struct SideValue
    {
        private readonly Side _value;

        private SideValue(Side side)
        {
            _value = side;
        }

        private bool Equals(SideValue other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is SideValue && Equals((SideValue)obj);
        }

        public override int GetHashCode()
        {
            return (int)_value;
        }

        public static implicit operator SideValue(Side value)
        {
            return new SideValue(value);
        }

        public static bool operator ==(SideValue left, Side right)
        {
            return left._value == right;
        }

        public static bool operator !=(SideValue left, Side right)
        {
            return !(left == right);
        }

        public static bool operator ==(SideValue left, SideValue right)
        {
            return left._value == right._value;
        }

        public static bool operator !=(SideValue left, SideValue right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Left maps to Right, and Right maps to Left.
        /// </summary>
        public static SideValue operator !(SideValue other)
        {
            return (Side)(other._value == Side.Left ? Side.Right : Side.Left);
        }
    }

    public Castle(Params @params, PcgRandom rng)
    {
        _rng = rng;
        Parameters = @params;
        Parameters.Generate(_rng);

        // One map layer per Layer value keeps the indexer's int casts in range.
        var layerCount = EnumExt.GetValues<Layer>().Count();
        var emptyBlock = new CastleBlock(CastleBlock.Category.Outside, CastleBlock.Type.Air, CastleBlock.Direction.Neutral);
        _map = new ProcGenMap<CastleBlock>(Parameters.Width, Parameters.Height, layerCount, emptyBlock);
        // Order matters here: connectors go last and overwrite their whole rectangle, including
        // the tower box columns they overlap.
        GenerateTowers();
        GenerateInterior();
        GenerateConnectors();
    }

    public Params Parameters { get; private set; }

    public int Height
    {
        get
        {
            return _map.Height;
        }
    }

    public int Width
    {
        get
        {
            return _map.Width;
        }
    }

    /// <summary>
    /// Casts the enum straight to a layer index. This works because Layer holds 0, 1 and 2 and the
    /// map was created with exactly that many layers.
    /// </summary>
    public ProcGenMap<CastleBlock>.Layer this[Layer layer]
    {
        get
        {
            return _map[(int)layer];
        }
    }

    private void GenerateTowers()
    {
        GenerateTower(0, Side.Left);
        // With the example sizes the right tower starts at 15 + 8 + 16 - 4 = 35, so it ends at
        // column 49, the last column of the 50-wide map.
        GenerateTower(
            Parameters.TowerBoxWidth + Parameters.ConnectorWidth * 2 + Parameters.InteriorBoxWidth - 4,
            Side.Right);
    }

    private void GenerateInterior()
    {
        // Draws the hall from xInterior: a background back wall, two-column side walls, a floor
        // row, and a two-row roof. The roof has a rounded, battlemented lip one column outside
        // each side, and a doorway is cut through both side walls at the end.
        var fg = this[Layer.Foreground];
        var bg = this[Layer.Background];
        var items = this[Layer.Items];

        var air = new CastleBlock(CastleBlock.Category.Interior, CastleBlock.Type.Air);
        var wall = new CastleBlock(CastleBlock.Category.Interior, CastleBlock.Type.Wall);
        var battlement = new CastleBlock(CastleBlock.Category.Interior, CastleBlock.Type.WallBattlement);
        var roundCorner = new CastleBlock(CastleBlock.Category.Interior, CastleBlock.Type.WallRoundCorner);

        // With the example sizes this is 15 + 4 - 2 = 17, just after the left connector's columns
        // 13 to 16.
        var xInterior = Parameters.TowerBoxWidth + Parameters.ConnectorWidth - 2;

        // Clears the whole box on every layer first, so nothing the towers wrote inside it
        // survives.
        foreach (var layer in new[] { fg, bg, items })
        {
            layer.FillRect(xInterior, 0, Parameters.InteriorBoxWidth, Parameters.InteriorBoxHeight, air);
        }

        bg.FillRect(xInterior, 0, Parameters.InteriorBoxWidth, Parameters.InteriorBoxHeight, wall);

        fg.FillRect(xInterior, 0, 2, Parameters.InteriorBoxHeight, wall.Facing(CastleBlock.Direction.West));
        fg.FillRect(xInterior + Parameters.InteriorBoxWidth - 2, 0, 2, Parameters.InteriorBoxHeight, wall.Facing(CastleBlock.Direction.East));

        fg.FillHLine(xInterior, 0, Parameters.InteriorBoxWidth, wall);
        fg.FillRect(xInterior, Parameters.InteriorBoxHeight - 2, Parameters.InteriorBoxWidth, 2, wall);

        // The lip column sits just outside the box at xInterior - 1. It holds a round corner below
        // the wall and a battlement one row above the roof, at InteriorBoxHeight.
        fg.FillRect(xInterior - 1, Parameters.InteriorBoxHeight - 2, 1, 2, wall);
        fg[xInterior - 1, Parameters.InteriorBoxHeight - 3] = roundCorner.Facing(CastleBlock.Direction.SouthWest);
        fg[xInterior - 1, Parameters.InteriorBoxHeight] = battlement;

        fg.FillRect(xInterior + Parameters.InteriorBoxWidth, Parameters.InteriorBoxHeight - 2, 1, 2, wall);
        fg[xInterior + Parameters.InteriorBoxWidth, Parameters.InteriorBoxHeight - 3] = roundCorner.Facing(CastleBlock.Direction.SouthEast);
        fg[xInterior + Parameters.InteriorBoxWidth, Parameters.InteriorBoxHeight] = battlement;

        // The starting column depends on width parity. For example, InteriorBoxWidth 17 at
        // xInterior 17 starts at 18 and places battlements at 18, 20, ..., 32, between the lip
        // battlements at 16 and 34.
        var x = Parameters.InteriorBoxWidth % 2 != 0 ? xInterior + 1 : xInterior + 2;
        for (var i = x; i < xInterior + Parameters.InteriorBoxWidth; i += 2)
        {
            fg[i, Parameters.InteriorBoxHeight] = battlement;
        }

        // Must run after the side walls: it reopens rows 1 to 3 across the full width, cutting
        // doorways through both side walls that line up with the connectors' air rows.
        fg.FillRect(xInterior, 1, Parameters.InteriorBoxWidth, Parameters.TowerSegmentHeight, air);
    }

    private void GenerateConnectors()
    {
        // With the example sizes, the left connector covers columns 13 to 16, including the tower
        // box's last two columns. The right connector starts at 33, right after the interior, and
        // runs into the right tower box at columns 35 and 36.
        GenerateConnector(Parameters.TowerBoxWidth - 2);
        GenerateConnector(Parameters.TowerBoxWidth + Parameters.ConnectorWidth + Parameters.InteriorBoxWidth - 2);
    }

    /// <summary>
    /// Fills the box with background wall and foreground air, then draws floor row 0 and ceiling
    /// row ConnectorBoxHeight - 1, leaving rows 1 to 3 open. The Items layer is left untouched.
    /// </summary>
    private void GenerateConnector(int x)
    {
        var fg = this[Layer.Foreground];
        var bg = this[Layer.Background];

        var air = new CastleBlock(CastleBlock.Category.Connector, CastleBlock.Type.Air);
        var wall = new CastleBlock(CastleBlock.Category.Connector, CastleBlock.Type.Wall);

        bg.FillRect(x, 0, Parameters.ConnectorBoxWidth, Parameters.ConnectorBoxHeight, wall);
        fg.FillRect(x, 0, Parameters.ConnectorBoxWidth, Parameters.ConnectorBoxHeight, air);

        fg.FillHLine(x, 0, Parameters.ConnectorBoxWidth, wall);
        fg.FillHLine(x, Parameters.ConnectorBoxHeight - 1, Parameters.ConnectorBoxWidth, wall);
    }

    /// <summary>
    /// Stamps one tower whose box starts at x. The shaft covers columns x + 2 to x + TowerBoxWidth
    /// - 3, with a two-column wall on each side, and the outer two columns at each edge receive
    /// only the top outcrop. side names the castle end the tower stands on.
    /// </summary>
    private void GenerateTower(int x, SideValue side)
    {
        var fg = this[Layer.Foreground];
        var bg = this[Layer.Background];
        var items = this[Layer.Items];

        var air = new CastleBlock(CastleBlock.Category.Tower, CastleBlock.Type.Air);
        var wall = new CastleBlock(CastleBlock.Category.Tower, CastleBlock.Type.Wall);
        var battlement = new CastleBlock(CastleBlock.Category.Tower, CastleBlock.Type.WallBattlement);
        var roundCorner = new CastleBlock(CastleBlock.Category.Tower, CastleBlock.Type.WallRoundCorner);
        var sharpCorner = new CastleBlock(CastleBlock.Category.Tower, CastleBlock.Type.WallSharpCorner);
        var spawner = new CastleBlock(CastleBlock.Category.Tower, CastleBlock.Type.Spawner);

        foreach (var layer in new[] { fg, bg, items })
        {
            layer.FillRect(x + 2, 0, Parameters.TowerSegmentWidth + 4, Parameters.TowerBoxHeight, air);
        }

        // The background wall stops one row short of the top so that row can hold the battlement
        // pattern.
        bg.FillRect(x + 2, 0, Parameters.TowerSegmentWidth + 4, Parameters.TowerBoxHeight - 1, wall);

        // With TowerBoxWidth 15, this places battlements at x + 3, 5, 7, 9 and 11.
        for (var i = 3; i < Parameters.TowerBoxWidth - 2; i += 2)
        {
            bg[x + i, Parameters.TowerBoxHeight - 1] = battlement;
        }

        fg.FillRect(x + 2, 0, 2, Parameters.TowerBoxHeight, wall.Facing(CastleBlock.Direction.West));
        fg.FillRect(x + Parameters.TowerBoxWidth - 4, 0, 2, Parameters.TowerBoxHeight, wall.Facing(CastleBlock.Direction.East));
        fg.FillHLine(x + 2, 0, Parameters.TowerBoxWidth - 4, wall);
        // The first platform goes on the wall facing away from the castle's end: the left tower
        // starts with its right wall and vice versa. The sides then alternate each segment.
        var sideV = !side;
        for (var i = 1; i < Parameters.TowerSegments + 1; i++)
        {
            // Segments are 3 rows tall, so for 5 segments the platforms sit at rows 4, 7, 10, 13
            // and 16.
            var sideY = i * Parameters.TowerSegmentHeight + 1;

            // The top two segments never get windows. The enemy roll happens only after a
            // successful window roll, because && skips the second Chance, so the number of random
            // draws varies with the outcomes.
            var window = (i < Parameters.TowerSegments - 1) && Chance(Parameters.TowerWindowChance);
            var enemy = window && Chance(Parameters.TowerEnemyChance);
            if (sideV == Side.Left)
            {
                // sideX is the first column inside the left wall pair. The platform is a stepped
                // wedge: two wall blocks at sideX, one at sideX + 1, and sharp corners along its
                // diagonal edge.
                var sideX = x + 4;
                var sideCorner = sharpCorner.Facing(CastleBlock.Direction.NorthEast);
                fg.FillVLine(sideX, sideY, 2, wall);
                fg.FillVLine(sideX + 1, sideY, 1, wall);
                fg[sideX + 2, sideY] = sideCorner;
                fg[sideX + 1, sideY + 1] = sideCorner;
                fg[sideX, sideY + 2] = sideCorner;

                if (window)
                {
                    // Carves a window through the wall pair at sideX - 2 and sideX - 1 in rows
                    // sideY + 3 to sideY + 5, with the lowest row opened only in the inner column.
                    // The spawner sits in that lowest opening on the Items layer, facing out.
                    fg.FillRect(sideX - 2, sideY + 4, 2, 2, air);
                    fg[sideX - 1, sideY + 3] = air;
                }

                if (enemy)
                {
                    items[sideX - 1, sideY + 3] = spawner.Facing(CastleBlock.Direction.West);
                }
            }
            else
            {
                // Mirrors the left case. With TowerBoxWidth 15, sideX is x + 8, so the wedge spans
                // x + 8 to x + 10 against the wall pair at sideX + 3 and sideX + 4.
                var sideX = x + Parameters.TowerBoxWidth - 7;
                var sideCorner = sharpCorner.Facing(CastleBlock.Direction.NorthWest);
                fg.FillVLine(sideX + 1, sideY, 1, wall);
                fg.FillVLine(sideX + 2, sideY, 2, wall);
                fg[sideX, sideY] = sideCorner;
                fg[sideX + 1, sideY + 1] = sideCorner;
                fg[sideX + 2, sideY + 2] = sideCorner;

                if (window)
                {
                    fg.FillRect(sideX + 3, sideY + 4, 2, 2, air);
                    fg[sideX + 3, sideY + 3] = air;
                }

                if (enemy)
                {
                    items[sideX + 3, sideY + 3] = spawner.Facing(CastleBlock.Direction.East);
                }
            }

            sideV = !sideV;
        }

        // Clears the top two rows of the shaft, then adds the outcrops: two-column wall blocks in
        // the outer columns, each with a sharp corner on its inner side and a rounded corner
        // underneath.
        fg.FillRect(x + 2, Parameters.TowerBoxHeight - 2, Parameters.TowerBoxWidth - 4, 2, air);
        fg.FillRect(x + 2, Parameters.TowerBoxHeight - 2, 2, 2, air);
        fg.FillRect(x, Parameters.TowerBoxHeight - 2, 2, 2, wall);
        fg[x + 2, Parameters.TowerBoxHeight - 2] = sharpCorner.Facing(CastleBlock.Direction.NorthEast);
        fg[x + 1, Parameters.TowerBoxHeight - 3] = roundCorner.Facing(CastleBlock.Direction.SouthWest);
        fg.FillRect(x + Parameters.TowerBoxWidth - 4, Parameters.TowerBoxHeight - 2, 2, 2, air);
        fg.FillRect(x + Parameters.TowerBoxWidth - 2, Parameters.TowerBoxHeight - 2, 2, 2, wall);
        fg[x + Parameters.TowerBoxWidth - 3, Parameters.TowerBoxHeight - 2] = sharpCorner.Facing(CastleBlock.Direction.NorthWest);
        fg[x + Parameters.TowerBoxWidth - 2, Parameters.TowerBoxHeight - 3] = roundCorner.Facing(CastleBlock.Direction.SouthEast);
        // As in the interior, this runs last so that doorway rows 1 to 3 cut through both wall
        // pairs and meet the connector passage.
        fg.FillRect(x + 2, 1, Parameters.TowerBoxWidth - 4, Parameters.TowerSegmentHeight, air);
    }

    /// <summary>
    /// Scales the probability to percent and compares it with an integer drawn by Range32(0, 100).
    /// For example, 0.75 becomes 75, so draws 0 to 74 succeed.
    /// </summary>
    private bool Chance(float chance)
    {
        var f = chance * 100f;
        var i = _rng.Range32(0, 100);
        return i < f;
    }
}
