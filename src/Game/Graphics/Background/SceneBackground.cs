/*
 * Fills a view rectangle with parallax background tiles drawn from pooled layers. Awake
 * initializes every layer and precaches its tiles under an inactive child object. GetTiles
 * appends, layer by layer, the tiles that cover the view. RevokeTiles hands tiles back to the
 * pools of their layers. Each layer is shifted and scaled by its Distance, and its Distribution
 * chooses a full grid, a single row, a single column or a single tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneBackground : Singleton<SceneBackground>
{
    #region Fields

    public BackgroundLayer[] Layers;

    /// <summary>
    /// Parent object for pooled tiles; because it is set inactive, tiles kept under it are hidden.
    /// </summary>
    Transform _backgroundTileCache;

    [SerializeField]
    protected float TileZDepth = 10;

    [SerializeField]
    protected float NoiseDensity = 1;

    [SerializeField]
    protected int Precache = 10;

    #endregion

    #region Methods

    void Awake()
    {
        _backgroundTileCache = new GameObject("Background Tiles").transform;
        _backgroundTileCache.parent = transform;
        _backgroundTileCache.gameObject.SetActive(false);

        for (int i = 0; i < Layers.Length; i++)
        {
            var layer = Layers[i];
            // The array index becomes the layer id stored on each of its tiles, which RevokeTiles
            // uses to find the layer again.
            layer.Initialize(i);
            layer.Precache(Precache, _backgroundTileCache);
        }
    }

    public void RevokeTiles(List<BackgroundTile> tiles)
    {
        foreach (var tile in tiles)
        {
            Layers[tile.LayerId].RevokeTile(tile, _backgroundTileCache);
        }
    }

    public void GetTiles(Rect view, float zoom, List<BackgroundTile> result)
    {
        foreach (var layer in Layers)
        {
            GetTiles(view, zoom, layer, result);
        }
    }

    void GetTiles(Rect view, float zoom, BackgroundLayer layer, List<BackgroundTile> result)
    {
        // Initialize leaves at least one texture, so this return only skips a layer that has not
        // been initialized.
        if (layer.Tiles.Length == 0)
        {
            return;
        }

        // Distance is clamped to 0..1 and sets the parallax. At 0 the layer ignores zoom and stays
        // fixed in the world. At 1 it scales fully with zoom and follows the view center. For
        // example, distance 0.5 with zoom 2 gives zoomScale 1.5, so a TileSize of 5 becomes 7.5.
        var distance = Mathf.Clamp01(layer.Distance);
        var zoomScale = Mathf.Lerp(1, zoom, distance);
        var tileSize = zoomScale * layer.TileSize;

        // The offset is where the layer's tile grid starts in world space. Moving the view by
        // minus the offset puts it in grid-local coordinates, so the distribution methods can work
        // from a grid starting at zero. For example, view center (10,0), distance 0.5 and Origin
        // zero give offset (5,0) and a local view center of (5,0).
        var offset = distance * view.center - zoomScale * layer.Origin;
        view.center -= offset;

        switch (layer.Distribution)
        {
            case BackgroundLayer.DistributionType.Planar:
                GetPlanar(view, tileSize, offset, layer, result);
                break;
            case BackgroundLayer.DistributionType.LinearX:
                GetLinearX(view, tileSize, offset, layer, result);
                break;
            case BackgroundLayer.DistributionType.LinearY:
                GetLinearY(view, tileSize, offset, layer, result);
                break;
            case BackgroundLayer.DistributionType.Single:
                GetSingle(view, tileSize, offset, layer, result);
                break;
        }
    }

    /// <summary>
    /// Covers the local view with whole cells, from the floor of the lower edge up to the floor of
    /// the upper edge plus one. For example, xMin -3, xMax 12 and tileSize 5 give cells -1 to 2, a
    /// width of 4, covering -5 to 15.
    /// </summary>
    void GetPlanar(Rect view, float tileSize, Vector2 offset, BackgroundLayer layer, List<BackgroundTile> result)
    {
        var minX = Mathf.FloorToInt(view.xMin / tileSize);
        var minY = Mathf.FloorToInt(view.yMin / tileSize);

        var maxX = Mathf.FloorToInt(view.xMax / tileSize) + 1;
        var maxY = Mathf.FloorToInt(view.yMax / tileSize) + 1;

        var width = maxX - minX;
        var height = maxY - minY;

        for (int i = 0; i < width; i++)
        {
            for (int k = 0; k < height; k++)
            {
                result.Add(GetTile(new Vector2(minX + i, minY + k), tileSize, offset, layer));
            }
        }
    }

    void GetLinearX(Rect view, float tileSize, Vector2 offset, BackgroundLayer layer, List<BackgroundTile> result)
    {
        // Only the row of cells at y = 0, spanning local 0 to tileSize, is produced, and only when
        // MathExt.Overlap reports that the view meets that band.
        if (MathExt.Overlap(view.yMin, view.yMax, 0, tileSize))
        {
            var minX = Mathf.FloorToInt(view.xMin / tileSize);
            var maxX = Mathf.FloorToInt(view.xMax / tileSize) + 1;

            var width = maxX - minX;

            for (int i = 0; i < width; i++)
            {
                result.Add(GetTile(new Vector2(minX + i, 0), tileSize, offset, layer));
            }
        }
    }

    void GetLinearY(Rect view, float tileSize, Vector2 offset, BackgroundLayer layer, List<BackgroundTile> result)
    {
        // Only the column of cells at x = 0 is produced, and only when the view meets the band
        // from 0 to tileSize on x.
        if (MathExt.Overlap(view.xMin, view.xMax, 0, tileSize))
        {
            var minY = Mathf.FloorToInt(view.yMin / tileSize);
            var maxY = Mathf.FloorToInt(view.yMax / tileSize) + 1;

            var height = maxY - minY;

            for (int i = 0; i < height; i++)
            {
                result.Add(GetTile(new Vector2(0, minY + i), tileSize, offset, layer));
            }
        }
    }

    void GetSingle(Rect view, float tileSize, Vector2 offset, BackgroundLayer layer, List<BackgroundTile> result)
    {
        // A single tile at the local origin, added only when the view meets its square on both
        // axes.
        if (MathExt.Overlap(view.xMin, view.xMax, 0, tileSize) && MathExt.Overlap(view.yMin, view.yMax, 0, tileSize))
        {
            result.Add(GetTile(Vector2.zero, tileSize, offset, layer));
        }
    }

    BackgroundTile GetTile(Vector2 tilePosition, float tileSize, Vector2 offset, BackgroundLayer layer)
    {
        // The texture index comes from Perlin noise sampled at the cell coordinates scaled by
        // NoiseDensity. For example, noise 0.5 with 3 textures gives index 1. A noise value of 1
        // or more would floor to the texture count, so the index is clamped to the last texture.
        var tile = 0;
        if (layer.Tiles.Length > 1)
        {
            var noise = Mathf.PerlinNoise(tilePosition.x * NoiseDensity + 0.5f, tilePosition.y * NoiseDensity + 0.5f);

            tile = Mathf.FloorToInt(noise * layer.Tiles.Length);
            if (tile >= layer.Tiles.Length)
            {
                tile = layer.Tiles.Length - 1;
            }
        }

        var backgroundTile = layer.GetTile(tile);
        // Cell times tileSize plus the layer offset gives the tile's lower-left corner in world
        // space. Depth grows with the raw layer Distance beyond TileZDepth.
        backgroundTile.transform.position = new Vector3(tilePosition.x * tileSize + offset.x, tilePosition.y * tileSize + offset.y, TileZDepth + layer.Distance);
        // Scaling the unit quad by tileSize makes adjacent cells meet edge to edge.
        backgroundTile.transform.localScale = tileSize * Vector3.one;

        return backgroundTile;
    }

    #endregion
}
