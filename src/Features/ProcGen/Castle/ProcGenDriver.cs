/*
 * Rebuilds a castle and a terrain curve every frame and shows the castle as ASCII text in a UI
 * Text. Awake settles the seed and builds the block-to-character table once. Update then restarts
 * the castle generator on stream 0 and the terrain generator on stream 1 from that seed, so
 * inspector edits appear on the next frame. Each castle block is turned into a character through a
 * three-level dictionary keyed by category, type and direction, and anything unmapped prints as
 * '?'.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ProcGenDriver : MonoBehaviour
{
    /// <summary>
    /// Stream numbers passed to PcgRandom with the seed. Castle and terrain use different streams
    /// of the same seed.
    /// </summary>
    private const int CastleRngStream = 0;
    private const int TerrainRngStream = 1;

    [SerializeField]
    private UInt64 _rngSeed;
    [SerializeField]
    private Text _debugView;
    [SerializeField]
    private Castle.Params _castleParams;
    [SerializeField]
    private Material _hudMaterial;
    [SerializeField]
    private bool _terrainRecomputeNormals = true;
    [SerializeField]
    private bool _terrainFlattenPeaks = true;
    [SerializeField]
    private bool _terrainUseAverageNormal = false;
    [SerializeField]
    private float _terrainRadiusX = 25f;
    [SerializeField]
    private float _terrainRadiusY = 8f;
    [SerializeField]
    private int _terrainDeformSteps = 32;
    [SerializeField]
    private float _terrainMinDistance = 1f;
    [SerializeField]
    private float _terrainMaxDistance = 2f;
    

    /// <summary>
    /// Replaced in MakeCastle on every frame, so the instance made in Awake is never the one the
    /// castle actually uses.
    /// </summary>
    private PcgRandom _castleRng;
    /// <summary>
    /// Category, then Type, then Direction, mapped to one character. MakeTiles fills it once and
    /// GetTile reads it.
    /// </summary>
    private System.Collections.Generic.Dictionary<CastleBlock.Category, System.Collections.Generic.Dictionary<CastleBlock.Type, System.Collections.Generic.Dictionary<CastleBlock.Direction, char>>> _tiles;
    private GameObject _terrain;

    private void Awake()
    {
        // Zero means no seed was set, so the current time is used and each run differs. The chosen
        // seed is written back into the field, which lets every later frame reuse it.
        if (_rngSeed == 0)
        {
            _rngSeed = (UInt64)DateTime.Now.ToFileTime();
        }

        _castleRng = new PcgRandom(_rngSeed, CastleRngStream);
        MakeTiles();
    }

    private void Update()
    {
        // Both the castle and the terrain are rebuilt from scratch on every frame.
        MakeCastle();
        MakeTerrain();
    }

    private void MakeTerrain()
    {
        // A destroyed Unity object compares as false here, so a removed terrain object is
        // recreated. Otherwise the same object and renderer are reused.
        if (!_terrain)
        {
            _terrain = new GameObject("Terrain", typeof(CurveDebugRenderer));
        }

        var renderer = _terrain.GetComponent<CurveDebugRenderer>();
        // Reassigned every frame so a material changed in the inspector takes effect.
        renderer.Material = _hudMaterial;

        // A new PcgRandom on the terrain stream is made for each call, so the terrain depends on
        // the seed and the terrain settings, not on how many frames have run.
        var terrain = new DeformedEllipseTerrain(
            new PcgRandom(_rngSeed, TerrainRngStream), 
            radiusX: _terrainRadiusX,
            radiusY: _terrainRadiusY,
            deformSteps: _terrainDeformSteps,
            minDistance: _terrainMinDistance,
            maxDistance: _terrainMaxDistance,
            useAverageNormal: _terrainUseAverageNormal,
            recomputeNormals: _terrainRecomputeNormals,
            flattenPeaks: _terrainFlattenPeaks);

        renderer.SetCurve(terrain.Curve);
    }

    private void MakeCastle()
    {
        // Restarting from the seed each frame keeps the castle tied to the seed. Reusing one
        // generator would draw a different castle every frame.
        _castleRng = new PcgRandom(_rngSeed, CastleRngStream);
        var castle = new Castle(_castleParams, _castleRng);
        // The header prints values read from the built castle's Parameters, not from the
        // serialized _castleParams.
        var cp = castle.Parameters;
        var debug = new StringBuilder();

        debug.AppendFormat("SEED = {0}\n", _rngSeed)
             .AppendFormat("Tower segment width = {0} | ", cp.TowerSegmentWidth)
             .AppendFormat("Tower segment height = {0} | ", cp.TowerSegmentHeight)
             .AppendFormat("Tower segments = {0}\n", cp.TowerSegments)
             .AppendFormat("Tower height = {0} | ", cp.TowerHeight)
             .AppendFormat("Tower box width = {0} | ", cp.TowerBoxWidth)
             .AppendFormat("Tower box height = {0}\n", cp.TowerBoxHeight)
             .AppendFormat("Interior width = {0} | ", cp.InteriorWidth)
             .AppendFormat("Interior height = {0} | ", cp.InteriorHeight)
             .AppendFormat("Interior rooms = {0} | ", cp.InteriorRooms)
             .AppendFormat("Interior box width = {0} | ", cp.InteriorBoxWidth)
             .AppendFormat("Interior box height = {0}\n", cp.InteriorBoxHeight)
             .AppendFormat("Connector width = {0}\n", cp.ConnectorWidth)
             .AppendFormat("WIDTH = {0} | ", cp.Width)
             .AppendFormat("HEIGHT = {0}\n", cp.Height)
             .AppendLine();

        debug.AppendLine("Background:\n");
        DrawLayer(castle, debug, Castle.Layer.Background);

        debug.AppendLine("\nForeground:\n");
        DrawLayer(castle, debug, Castle.Layer.Foreground);
        
        _debugView.text = debug.ToString();
    }

    private void DrawLayer(Castle castle, StringBuilder debug, Castle.Layer layer)
    {
        // Rows go from the top index down to 0, so larger y appears higher in the text. Each row
        // starts with a two-digit index, e.g. row 7 as "07:   ".
        for (int y = castle.Height - 1; y >= 0; --y)
        {
            debug.AppendFormat("{0:00}:   ", y);
            for (int x = 0; x < castle.Width; ++x)
            {
                // Layers are indexed x first, then y.
                var block = castle[layer][x, y];
                var tile = GetTile(block);
                debug.Append(tile);
            }

            debug.AppendLine();
        }

        debug.AppendLine();
        // Six spaces match the width of the "00:   " row prefix, so the ruler lines up with the
        // grid columns. The ruler prints x mod 10, e.g. 13 columns as 0123456789012. Its length
        // comes from Parameters.Width, while the rows use castle.Width.
        debug.Append("      ");
        for (int x = 0; x < castle.Parameters.Width; ++x)
        {
            debug.AppendFormat("{0}", x % 10);
        }
    }

    private void MakeTiles()
    {
        _tiles = new System.Collections.Generic.Dictionary<CastleBlock.Category, System.Collections.Generic.Dictionary<CastleBlock.Type, System.Collections.Generic.Dictionary<CastleBlock.Direction, char>>>();

        // All four categories get the same wall characters, so walls look alike in every category.
        // Only Air and Spawner characters differ by category.
        CastleBlock.Category[] categories =
        {
            CastleBlock.Category.Outside,
            CastleBlock.Category.Interior,
            CastleBlock.Category.Tower,
            CastleBlock.Category.Connector
        };

        foreach (var category in categories)
        {
            AddTile(category, CastleBlock.Type.Wall, '#');
            AddTile(category, CastleBlock.Type.WallBattlement, '^');

            CastleBlock.Direction[] leftRoundCornerDirs =
            {
                CastleBlock.Direction.NorthWest,
                CastleBlock.Direction.SouthWest
            };

            foreach (var d in leftRoundCornerDirs)
            {
                // West-facing round corners draw as '(' and east-facing ones as ')'.
                AddTile(category, CastleBlock.Type.WallRoundCorner, '(', d);
            }

            CastleBlock.Direction[] rightRoundCornerDirs =
            {
                CastleBlock.Direction.NorthEast,
                CastleBlock.Direction.SouthEast
            };

            foreach (var d in rightRoundCornerDirs)
            {
                AddTile(category, CastleBlock.Type.WallRoundCorner, ')', d);
            }

            // The Neutral '<' is the fallback for any sharp-corner direction without its own
            // entry. The four diagonals below get '\' or '/' instead.
            AddTile(category, CastleBlock.Type.WallSharpCorner, '<');
            AddTile(category, CastleBlock.Type.WallSharpCorner, '\\', CastleBlock.Direction.NorthEast);
            AddTile(category, CastleBlock.Type.WallSharpCorner, '\\', CastleBlock.Direction.SouthWest);
            AddTile(category, CastleBlock.Type.WallSharpCorner, '/', CastleBlock.Direction.NorthWest);
            AddTile(category, CastleBlock.Type.WallSharpCorner, '/', CastleBlock.Direction.SouthEast);
        }

        // Each category has its own Air character, so empty space shows which region it belongs
        // to.
        AddTile(CastleBlock.Category.Outside, CastleBlock.Type.Air, ' ');
        AddTile(CastleBlock.Category.Interior, CastleBlock.Type.Air, '`');
        AddTile(CastleBlock.Category.Tower, CastleBlock.Type.Air, '~');
        AddTile(CastleBlock.Category.Connector, CastleBlock.Type.Air, '*');

        // Spawners are mapped only for Interior and Tower. A spawner in any other category prints
        // '?'.
        AddTile(CastleBlock.Category.Interior, CastleBlock.Type.Spawner, 'S');
        AddTile(CastleBlock.Category.Tower, CastleBlock.Type.Spawner, 's');
    }

    /// <summary>
    /// Creates the inner dictionaries on first use. Registering the same key again overwrites the
    /// earlier character. Entries with no direction are stored under Neutral.
    /// </summary>
    private void AddTile(CastleBlock.Category category, CastleBlock.Type type, char tile, CastleBlock.Direction direction = CastleBlock.Direction.Neutral)
    {
        System.Collections.Generic.Dictionary<CastleBlock.Type, System.Collections.Generic.Dictionary<CastleBlock.Direction, char>> type2tile;
        if (!_tiles.TryGetValue(category, out type2tile))
        {
            type2tile = new System.Collections.Generic.Dictionary<CastleBlock.Type, System.Collections.Generic.Dictionary<CastleBlock.Direction, char>>();
            _tiles[category] = type2tile;
        }

        System.Collections.Generic.Dictionary<CastleBlock.Direction, char> dir2tile;
        if (!type2tile.TryGetValue(type, out dir2tile))
        {
            dir2tile = new System.Collections.Generic.Dictionary<CastleBlock.Direction, char>();
            type2tile[type] = dir2tile;
        }

        dir2tile[direction] = tile;
    }

    /// <summary>
    /// Lookup tries the block's own direction first, then Neutral, and otherwise returns '?'. For
    /// example, a Wall block facing North has no North entry, so it falls back to Neutral and
    /// prints '#'. An unknown category or type returns '?' at once.
    /// </summary>
    private char GetTile(CastleBlock block)
    {
        var category = block.ThisCategory;
        var type = block.ThisType;
        var direction = block.ThisDirection;

        System.Collections.Generic.Dictionary<CastleBlock.Type, System.Collections.Generic.Dictionary<CastleBlock.Direction, char>> type2tile;
        if (!_tiles.TryGetValue(category, out type2tile))
        {
            return '?';
        }

        System.Collections.Generic.Dictionary<CastleBlock.Direction, char> dir2tile;
        if (!type2tile.TryGetValue(type, out dir2tile))
        {
            return '?';
        }

        char tile;
        if (dir2tile.TryGetValue(direction, out tile))
        {
            return tile;
        }

        return dir2tile.TryGetValue(CastleBlock.Direction.Neutral, out tile) ? tile : '?';
    }
}
