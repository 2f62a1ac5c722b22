using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the scene background tiles that fall inside this display's camera view under TileContainer
/// each frame.
/// </summary>
public class BackgroundDisplay : MonoBehaviour
{
    [SerializeField]
    protected Transform TileContainer;

    [SerializeField]
    protected SplitCamera SplitCamera;

    private SceneBackground _sceneBackground;

    private List<BackgroundTile> _tiles;

    private void Awake()
    {
        _sceneBackground = Singleton<SceneBackground>.Find();
        SplitCamera.AddExclusiveRender(this.TileContainer);

        _tiles = new List<BackgroundTile>();
    }

    private void LateUpdate()
    {
        // Revoke tiles that are being rendered by this display,
        // and clear the tiles list.

        _sceneBackground.RevokeTiles(_tiles);
        _tiles.Clear();

        // Grab the background tiles on this display and reparent them to the container.

        _sceneBackground.GetTiles(GetViewRect(), SplitCamera.SizeScale, _tiles);
        
        foreach (var tile in _tiles)
        {
            tile.transform.parent = this.TileContainer;
        }
    }

    /// <summary>
    /// Axis-aligned bounds of the four viewport corners, so a rotated camera's view is still fully
    /// covered.
    /// </summary>
    private Rect GetViewRect()
    {
        var viewRect = SplitCamera.Camera;

        // get the four corners of the screen in world coordinates
        var corners = new[]
        {
            viewRect.ViewportToWorldPoint(new Vector3(0, 0)),
            viewRect.ViewportToWorldPoint(new Vector3(1, 0)),
            viewRect.ViewportToWorldPoint(new Vector3(1, 1)),
            viewRect.ViewportToWorldPoint(new Vector3(0, 1)),
        };

        // Starting at the extreme opposite values lets the first corner set both min and max.
        var min = new Vector2(float.MaxValue, float.MaxValue);
        var max = new Vector2(float.MinValue, float.MinValue);

        foreach (var corner in corners)
        {
            if (min.x > corner.x) min.x = corner.x;
            if (min.y > corner.y) min.y = corner.y;

            if (max.x < corner.x) max.x = corner.x;
            if (max.y < corner.y) max.y = corner.y;
        }

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }
}
