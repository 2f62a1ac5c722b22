/*
 * A unit quad that shows one background tile and records which layer and texture pool it belongs
 * to. Awake builds a square mesh with corners (0,0) to (1,1), so the transform's position is its
 * lower-left corner and its scale is its side length. Initialize then sets the ids and the
 * material.
 */
using UnityEngine;

public class BackgroundTile : MonoBehaviour
{
    #region Fields

    MeshFilter _meshFilter;
    MeshRenderer _meshRenderer;

    #endregion

    #region Properties

    public int LayerId { get; private set; }

    public int TileId { get; private set; }

    #endregion

    #region Methods

    void Awake()
    {
        _meshFilter = GetComponent<MeshFilter>();
        _meshRenderer = GetComponent<MeshRenderer>();

        _meshFilter.mesh = MeshFactory.Plane(new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1), -Vector3.forward);
    }

    /// <summary>
    /// LayerId and TileId are what SceneBackground and BackgroundLayer use to return the tile to
    /// the right pool.
    /// </summary>
    public void Initialize(int layer, int tile, Material material)
    {
        LayerId = layer;
        TileId = tile;
        _meshRenderer.sharedMaterial = material;
    }

    #endregion
}
