/*
 * Builds a playable map scene in code. Hills draws a height field into a texture and hands it to
 * Create. Create adds the managers, then the terrain with two layers over that one texture, a
 * trigger box around the stage, the collection prefabs, spawners on chosen columns, the crate
 * weights and the background. It then runs the caller's extras, and builds the player view and the
 * game object last. Parallax and Sounds are helpers other maps use as well, while PlayerView, Hud
 * and WeaponList wire the single player's camera, HUD widgets and shop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A map scene: the terrain from a source texture filled in code, the managers the game finds (in an order that
/// lets each find what it needs in its Awake), spawners on the ground, the collections' prefabs, one player view.
/// </summary>
public static class MapScene
{
    /// <summary>The first map: rolling hills, with a thin ledge over them.</summary>
    public static void Hills()
    {
        // One pixel per world unit: 160 columns wide and 64 rows high.
        var shape = new Texture2D(160, 64);
        for (var x = 0; x < shape.width; x++)
        {
            // Ground top of column x lies between 15 and 33, since the two sines add at most 9
            // either way; at x = 0 it is exactly 24.
            var height = 24 + 6 * Mathf.Sin(x / 14f) + 3 * Mathf.Sin(x / 5f);
            for (var y = 0; y < shape.height; y++)
            {
                // A floating ledge two rows thick, over columns 64 to 95 at rows 40 and 41, above
                // the highest ground.
                var ledge = x >= 64 && x < 96 && y >= 40 && y < 42;
                // Alpha 1 marks solid and 0 empty; the spawner scan in Create tests alpha against
                // 0.5.
                shape.SetPixel(x, y, new Color(1, 1, 1, y < height || ledge ? 1 : 0));
            }
        }
        // Spawners stand over columns 20, 45, 100, 125 and 145. The sky is at distance 1, while
        // the mountains and far hills are at 0.7 and 0.4 with two and three tiles.
        Create(shape, new Color(0.45f, 0.3f, 0.15f), new[] { 20, 45, 100, 125, 145 }, new[]
        {
            Parallax("Sky", BackgroundLayer.DistributionType.Planar, 1, 20, Vector2.zero),
            Parallax("Mountains", BackgroundLayer.DistributionType.LinearX, 0.7f, 30, Vector2.zero, 2),
            Parallax("Far Hills", BackgroundLayer.DistributionType.LinearX, 0.4f, 20, Vector2.zero, 3),
        });
    }

    /// <summary>
    /// A map over the shape's opaque pixels (one a unit), with spawners on top of the given columns, the background's
    /// layers, and what <paramref name="extras"/> adds once the managers are there.
    /// </summary>
    public static void Create(Texture2D shape, Color ground, int[] spawnColumns, BackgroundLayer[] background, Action extras = null)
    {
        Build.Object("Input", null, typeof(InputBroker), typeof(InputScaler));
        Build.Object("EventSystem", null, typeof(EventSystem), typeof(UIInputModule));
        var audio = Build.Object("Audio Manager", null, typeof(AudioManager));
        audio.GetComponent<AudioSource>().clip = Build.Sound("Music", 120).AudioClip;
        audio.GetComponent<AudioManager>().UnderwaterAudio = new AudioMixerGroup { name = "Underwater" };
        Build.Object("Physic Manager", null, typeof(PhysicManager));
        Build.Object("Destruction Manager", null, typeof(DestructionManager));
        Build.Object("Splash Manager", null, typeof(SplashManager));

        var terrain = Build.Object("Terrain", null, typeof(Terrain2D)).GetComponent<Terrain2D>();
        terrain.PhMat = new PhysicsMaterial2D { name = "Ground", friction = 0.6f };
        terrain.HitSounds = Sounds("Ground Hit");
        terrain.ChopSounds = Sounds("Ground Chop");
        // Both Terrain2DLayer components read the same shape: order 0 in the ground colour and
        // order 1 at 0.6 of it. Multiplying a Color by a float scales alpha too, so layer 1's
        // material has alpha 0.6.
        Layer(terrain, shape, 0, ground);
        Layer(terrain, shape, 1, ground * 0.6f);
        Build.Object("Terrain Painter", null, typeof(Terrain2DPainter));
        Build.Object("Terrain Debugger", null, typeof(Terrain2DDebugger));

        var stage = Build.Object("Stage", null, typeof(BoxCollider2D), typeof(StageManager));
        stage.layer = PhysicManager.IgnoreRaycastLayer;
        // The trigger box sits on the ignore-raycast layer, centred on the map. For Hills' 160 by
        // 64 map it is 200 by 124, so it spans x from -20 to 180 and y from -30 to 94.
        stage.transform.position = new Vector3(shape.width / 2f, shape.height / 2f);
        var bounds = stage.GetComponent<BoxCollider2D>();
        bounds.isTrigger = true;
        bounds.size = new Vector2(shape.width + 40, shape.height + 60);

        var collections = Build.Object("Collection Manager", null, typeof(CollectionManager), typeof(ActorCollection),
            typeof(PolygonCollection), typeof(FXCollection), typeof(MusicCollection));
        // Only the actor and FX collections are filled here; the polygon and music collections on
        // the same object get nothing.
        Prefabs.Actors(collections.GetComponent<ActorCollection>());
        Prefabs.FX(collections.GetComponent<FXCollection>());

        var spawners = Build.Object("Spawners", null).transform;
        // Each column is scanned down from the top row to the first pixel with alpha of at least
        // 0.5, and the spawner goes three units above it. In Hills, column 20 has height 24 + 5.94
        // - 2.27 = 27.67, so its top solid row is 27 and its spawner stands at 30. A column with
        // nothing solid stops at y = 0, which gives 3.
        foreach (var x in spawnColumns)
        {
            var y = shape.height - 1;
            while (y > 0 && shape.GetPixel(x, y).a < 0.5f)
                y--;
            Prefabs.Part("Spawner", spawners, x, y + 3, typeof(PointSpawner));
        }
        Build.Object("Spawn Manager", null, typeof(SpawnManager));
        var crates = Build.Object("Crate Spawner", null, typeof(CrateSpawner)).GetComponent<CrateSpawner>();
        // Adds one weight per weapon id from 0 through Extinguisher onto whatever the list already
        // holds. Pickaxe and Extinguisher get 0 and every other id gets 1.
        for (var i = 0; i <= WeaponId.Extinguisher; i++)
            crates.WeaponProbabilities.Add(i == WeaponId.Pickaxe || i == WeaponId.Extinguisher ? 0 : 1);
        Build.Object("Background", null, typeof(SceneBackground)).GetComponent<SceneBackground>().Layers = background;
        // Extras run after the managers, terrain, collections, spawners and background exist, and
        // before the player view and game object are built.
        if (extras != null)
            extras();

        PlayerView();
        Build.Object("Game", null, typeof(SplitScreen), typeof(GameInfo));
    }

    private static void Layer(Terrain2D terrain, Texture2D shape, int order, Color color)
    {
        // Each call adds one more layer component to the terrain's object, then sets its Source,
        // LayerOrder and GroundMaterial fields by name.
        var layer = terrain.gameObject.AddComponent<Terrain2DLayer>();
        Build.Set(layer, "Source", shape);
        Build.Set(layer, "LayerOrder", order);
        Build.Set(layer, "GroundMaterial", new Material(Shader.Find("Sprites/Default")) { name = "Ground " + order, color = color });
    }

    /// <summary>A parallax layer of blank tiles, at a distance from 0 (with the world) to 1 (with the camera).</summary>
    public static BackgroundLayer Parallax(string name, BackgroundLayer.DistributionType distribution, float distance, float tileSize, Vector2 origin, int tiles = 1)
    {
        // Tile textures are blank 64 by 64 and numbered from 1, so Parallax("Mountains", ..., 2)
        // gives Mountains 1 and Mountains 2, and tiles = 0 gives an empty array. Each layer gets
        // its own unlit transparent material with the layer's name.
        return new BackgroundLayer
        {
            Distribution = distribution, Distance = distance, TileSize = tileSize, Origin = origin,
            Material = new Material(Shader.Find("Unlit/Transparent")) { name = name },
            Tiles = Enumerable.Range(1, tiles).Select(i => (Texture)new Texture2D(64, 64) { name = name + " " + i }).ToArray(),
        };
    }

    public static SoundSet Sounds(string name)
    {
        // A sound set holding exactly one sound built from the name, stored through its Sounds
        // field.
        var set = new SoundSet();
        Build.Set(set, "Sounds", new[] { Build.Sound(name) });
        return set;
    }

    /// <summary>The player view that comes out of the box: a camera, the HUD's canvas, the crosshair, the shop.</summary>
    private static void PlayerView()
    {
        var view = Build.Object("Player View", null, typeof(PlayerView)).GetComponent<PlayerView>();
        // The camera part sits at the view's origin, 10 units back along z, and the view keeps its
        // SplitCamera.
        var camera = Prefabs.Part("Camera", view.transform, 0, 0, typeof(Camera), typeof(SplitCamera));
        camera.transform.localPosition = new Vector3(0, 0, -10);
        view.SplitCamera = camera.GetComponent<SplitCamera>();

        var canvas = Build.UI("Canvas", view.transform, typeof(Canvas), typeof(CanvasScaler), typeof(HUD));
        // The HUD canvas uses screen-space-camera mode with the view's own camera; the shop is
        // built under this canvas and left inactive.
        canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        canvas.GetComponent<Canvas>().worldCamera = camera.GetComponent<Camera>();
        Build.Set(view, "Canvas", canvas.GetComponent<Canvas>());
        view.Hud = Hud(canvas.GetComponent<HUD>());

        var crosshair = Build.Object("Crosshair", view.transform, typeof(LineRenderer), typeof(Crosshair));
        Build.Set(crosshair.GetComponent<Crosshair>(), "AimPoint", Prefabs.Part("Aim Point", crosshair.transform, 0, 0, typeof(SpriteRenderer)).transform);
        Build.Set(view, "Crosshair", crosshair.GetComponent<Crosshair>());
        view.Shop = Build.Inactive(Build.UI("Shop", canvas.transform));

        // The background display gets an empty Tiles container and the same SplitCamera as the
        // view.
        var background = Build.Object("Background Display", view.transform, typeof(BackgroundDisplay)).GetComponent<BackgroundDisplay>();
        Build.Set(background, "TileContainer", Build.Object("Tiles", background.transform).transform);
        Build.Set(background, "SplitCamera", view.SplitCamera);
    }

    /// <summary>One widget for each of the HUD's fields, inside the group whose name it starts with.</summary>
    private static HUD Hud(HUD hud)
    {
        // Maps a field-name prefix to the HUD field that holds its group: Health and Breadth share
        // HealthGroup, and ClipAmmo and TotalAmmo share AmmoGroup.
        var groups = new Dictionary<string, string>
        {
            { "Health", "HealthGroup" }, { "Breadth", "HealthGroup" }, { "Carrot", "ScoreGroup" }, { "Death", "ScoreGroup" },
            { "Timer", "TimerGroup" }, { "Info", "InfoGroup" }, { "ClipAmmo", "AmmoGroup" }, { "TotalAmmo", "AmmoGroup" },
        };
        // Fields ending in Group sort first, because false orders before true. So each group
        // widget is built and stored on the hud before a member reads it with GetValue below.
        foreach (var field in typeof(HUD).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).OrderBy(f => !f.Name.EndsWith("Group")))
        {
            var type = field.FieldType;
            // Only serialized, non-public instance fields of type RectTransform, Image, Text,
            // Outline or WeaponList get a widget; all other fields are skipped.
            if (!field.IsDefined(typeof(SerializeField), false) || type != typeof(RectTransform) && type != typeof(Image) && type != typeof(Text) && type != typeof(Outline) && type != typeof(WeaponList))
                continue;
            // A member whose name starts with a prefix is parented to that group's widget, so a
            // field starting with ClipAmmo goes under the object held in AmmoGroup. Group fields
            // and unmatched fields stay directly under the HUD.
            var parent = hud.transform;
            foreach (var group in groups)
                if (field.Name.StartsWith(group.Key) && !field.Name.EndsWith("Group"))
                    parent = ((RectTransform)field.DeclaringType.GetField(group.Value, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hud));
            // A RectTransform field gets a bare UI object, and any other type gets a component of
            // that type; whichever one results is stored back into the field.
            var widget = Build.UI(field.Name, parent, type == typeof(RectTransform) ? new Type[0] : new[] { type });
            if (type == typeof(WeaponList))
                WeaponList(widget.GetComponent<WeaponList>());
            field.SetValue(hud, type == typeof(RectTransform) ? widget.GetComponent<RectTransform>() : widget.GetComponent(type));
        }
        return hud;
    }

    private static void WeaponList(WeaponList list)
    {
        // The list gets a weapon image prefab built by Host.Prefab, and a loop separator built as
        // its own child.
        Build.Set(list, "WeaponImagePrefab", Host.Prefab(() => Build.UI<Image>("Weapon Image", null)));
        Build.Set(list, "LoopSeparator", Build.UI<Image>("Loop Separator", list.transform));
    }
}
