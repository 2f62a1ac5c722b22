using UnityEngine;

/// <summary>
/// A map scene: the terrain from a source texture filled in code, the managers the game finds, the stage's bounds.
/// </summary>
public static class MapScene
{
    /// <summary>The first map: rolling hills, with a thin ledge over them.</summary>
    public static void Hills()
    {
        var shape = new Texture2D(160, 64);
        for (var x = 0; x < shape.width; x++)
        {
            var height = 24 + 6 * Mathf.Sin(x / 14f) + 3 * Mathf.Sin(x / 5f);
            for (var y = 0; y < shape.height; y++)
            {
                var ledge = x >= 64 && x < 96 && y >= 40 && y < 42;
                shape.SetPixel(x, y, new Color(1, 1, 1, y < height || ledge ? 1 : 0));
            }
        }
        Create(shape, new Color(0.45f, 0.3f, 0.15f));
    }

    public static void Create(Texture2D shape, Color ground)
    {
        var collections = Build.Object("Collection Manager", null, typeof(CollectionManager), typeof(PolygonCollection));

        var terrain = Build.Object("Terrain", null, typeof(Terrain2D)).GetComponent<Terrain2D>();
        terrain.PhMat = new PhysicsMaterial2D { name = "Ground", friction = 0.6f };
        Layer(terrain, shape, 0, ground);
        Layer(terrain, shape, 1, ground * 0.6f);
        Build.Object("Terrain Painter", null, typeof(Terrain2DPainter));

        var stage = Build.Object("Stage", null, typeof(BoxCollider2D), typeof(StageManager));
        stage.transform.position = new Vector3(shape.width / 2f, shape.height / 2f);
        var bounds = stage.GetComponent<BoxCollider2D>();
        bounds.isTrigger = true;
        bounds.size = new Vector2(shape.width + 40, shape.height + 60);
    }

    private static void Layer(Terrain2D terrain, Texture2D shape, int order, Color color)
    {
        var layer = terrain.gameObject.AddComponent<Terrain2DLayer>();
        Build.Set(layer, "Source", shape);
        Build.Set(layer, "LayerOrder", order);
        Build.Set(layer, "GroundMaterial", new Material(Shader.Find("Sprites/Default")) { name = "Ground " + order, color = color });
    }
}
