/*
 * Holds one background layer's settings and a pool of reusable tile objects for each of its
 * textures. Initialize must run first: it builds one queue and one material copy per texture, and
 * Precache, GetTile and RevokeTile all index those arrays by texture index. GetTile takes a tile
 * from the matching queue or creates a new one. RevokeTile reparents a tile to the given container
 * and puts it back in the queue for its TileId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BackgroundLayer
{
    #region Fields

    public enum DistributionType
    {
        Planar,
        LinearX,
        LinearY,
        Single
    }

    public DistributionType Distribution;
    public float Distance;
    public Vector2 Origin;
    public Texture[] Tiles;
    public Material Material;

    public float TileSize = 5.0f;

    int _layerId;

    Queue<BackgroundTile>[] _queues;
    Material[] _materials;

    #endregion

    #region Methods

    public void Initialize(int id)
    {
        _layerId = id;

        // An empty texture list falls back to the base material's main texture, so after this the
        // per-texture arrays have at least one entry.
        if (Tiles.Length == 0)
        {
            Tiles = new[] { Material.mainTexture };
        }
        _queues = new Queue<BackgroundTile>[Tiles.Length];
        _materials = new Material[Tiles.Length];

        for (int i = 0; i < _queues.Length; i++)
        {
            _queues[i] = new Queue<BackgroundTile>();
            // Each texture gets its own copy of the base material, so tiles with different
            // textures can be drawn side by side.
            _materials[i] = new Material(Material) { mainTexture = Tiles[i]};
        }
    }

    public void Precache(int precache, Transform container)
    {
        // The requested count is spread over the textures and rounded, with at least one per
        // texture. For example, 10 requested with 3 textures gives round(3.33) = 3 of each, 9
        // tiles in all.
        precache = Mathf.Max(Mathf.RoundToInt((float)(precache) / Tiles.Length), 1);

        for (int k = 0; k < precache; k++)
        {
            for (int i = 0; i < Tiles.Length; i++)
            {
                // Each new tile goes straight into its queue and under the container, so later
                // GetTile calls reuse it.
                RevokeTile(CreateTile(i), container);
            }
        }
    }

    public BackgroundTile GetTile(int tile)
    {
        var queue = _queues[tile];
        return queue.Count > 0 ? queue.Dequeue() : CreateTile(tile);
    }

    public void RevokeTile(BackgroundTile tile, Transform container)
    {
        tile.transform.parent = container;

        _queues[tile.TileId].Enqueue(tile);
    }

    BackgroundTile CreateTile(int tile)
    {
        var tileView = new GameObject("Tile " + _layerId + "-" + tile, typeof(MeshFilter), typeof(MeshRenderer), typeof(BackgroundTile)).GetComponent<BackgroundTile>();
        tileView.Initialize(_layerId, tile, _materials[tile]);
        return tileView;
    }

    #endregion
}
