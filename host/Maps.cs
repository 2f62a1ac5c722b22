/*
 * Builds the Lagoon and Planet maps on top of MapScene.Create. Each one draws its terrain into a
 * texture through Shape from a per-pixel test and passes spawn columns and parallax layers. It
 * then adds its own objects in the extras callback, which Create runs once the managers and
 * terrain exist. CollisionMatrix turns on collisions between the Water Volume layer and six other
 * layers.
 */
using System;
using UnityEngine;

/// <summary>
/// The maps after Hills: a lagoon with water and platforms, and a planet with its own gravity.
/// </summary>
public static class Maps
{
    /// <summary>The water's volume counts the actors' colliders: it meets their layers, as its surface (on Water) meets none.</summary>
    public static void CollisionMatrix()
    {
        // Passing false to IgnoreLayerCollision turns collision between the pair on.
        foreach (var layer in new[] { "Default", "Actor Overlap", "Actor Raycast", "Ragdoll", "Projectile", "Interactive" })
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Water Volume"), LayerMask.NameToLayer(layer), false);
    }

    /// <summary>Shores around a flooded basin; one platform rises out of the water, one up to a ledge with a rock on it.</summary>
    public static void Lagoon()
    {
        var shape = Shape(160, 64, (x, y) =>
        {
            // Basin weight is 0 up to x = 44 and from x = 116 on, and 1 from x = 56 to x = 104,
            // rising over 12 columns on each side. At x = 50 it is min(6, 66) / 12 = 0.5.
            var basin = Mathf.Clamp01(Mathf.Min(x - 44, 116 - x) / 12f);
            var ledge = x >= 128 && x < 156 && y >= 44 && y < 46;
            // The ground top blends from the wavy shore height near 28 down to 8 by that weight;
            // at x = 50 it is about (26.67 + 8) / 2 = 17.3.
            return y < Mathf.Lerp(28 + 2 * Mathf.Sin(x / 9f), 8, basin) || ledge;
        });
        MapScene.Create(shape, new Color(0.55f, 0.45f, 0.3f), new[] { 15, 35, 120, 140 }, new[]
        {
            MapScene.Parallax("Sky", BackgroundLayer.DistributionType.Planar, 1, 20, Vector2.zero),
            MapScene.Parallax("Palms", BackgroundLayer.DistributionType.LinearX, 0.5f, 15, Vector2.zero, 2),
        }, () =>
        {
            var water = Build.Object("Water", null, typeof(BoxCollider2D), typeof(Water2D));
            water.layer = LayerMask.NameToLayer("Water Volume");
            // The water box spans x from 45 to 115 and y from 0 to 25, covering the flat basin
            // floor at height 8.
            water.transform.position = new Vector3(80, 12.5f);
            water.GetComponent<BoxCollider2D>().size = new Vector2(70, 25);
            water.GetComponent<Water2D>().HitSounds = MapScene.Sounds("Water Hit");
            var surface = Prefabs.Part("Surface", water.transform, 0, 0, typeof(EdgeCollider2D));
            surface.layer = PhysicManager.WaterLayer;
            // With the part at the water's origin, the edge lies 12.5 above the box's centre,
            // along its top at y = 25, and is as wide as the box.
            surface.GetComponent<EdgeCollider2D>().points = new[] { new Vector2(-35, 12.5f), new Vector2(35, 12.5f) };

            // The first platform starts at y = 10 and can rise 17 to y = 27, above the water line
            // at 25. The second rises from 31.5 by 15 to 46.5, just over the ledge top at 46.
            Platform(new Vector2(95, 10), 17);
            Platform(new Vector2(122, 31.5f), 15);
            var rock = Build.Object("Rock", null, typeof(CircleCollider2D), typeof(Rock));
            // The rock sits over the ledge, which covers columns 128 to 155 with its top at 46;
            // its 0.8 radius leaves its bottom at 46.2.
            rock.transform.position = new Vector3(150, 47);
            rock.GetComponent<CircleCollider2D>().radius = 0.8f;
            rock.GetComponent<Rigidbody2D>().mass = 5;
        });
    }

    /// <summary>A platform of 3 by 0.5 that slides up from where it starts and back.</summary>
    private static void Platform(Vector2 bottom, float travel)
    {
        var platform = Build.Object("Platform", null, typeof(BoxCollider2D), typeof(SliderJoint2D), typeof(Platform));
        platform.transform.position = bottom;
        platform.GetComponent<BoxCollider2D>().size = new Vector2(3, 0.5f);
        platform.GetComponent<Rigidbody2D>().freezeRotation = true;
        Build.Set(platform.GetComponent<Platform>(), "DamageAbsorption", 0f);
        Build.Set(platform.GetComponent<Platform>(), "Force", 80f);
        Build.Set(platform.GetComponent<Platform>(), "Speed", 2f);
        var slider = platform.GetComponent<SliderJoint2D>();
        // An angle of 90 makes the joint slide along y. With no connected body, the connected
        // anchor is a world point, so the limits from 0 to travel run upward from the start.
        slider.angle = 90;
        slider.connectedAnchor = bottom;
        slider.useLimits = true;
        slider.limits = new JointTranslationLimits2D { max = travel };
    }

    /// <summary>A round planet that pulls everything near it toward its centre; bunnies and crates spawn all around it.</summary>
    public static void Planet()
    {
        var centre = new Vector2(50, 50);
        var shape = Shape(100, 100, (x, y) =>
        {
            var offset = new Vector2(x, y) - centre;
            // Solid within 28 of the centre plus a wobble of 1.5 that repeats five times around,
            // so the radius runs from 26.5 to 29.5.
            return offset.magnitude < 28 + 1.5f * Mathf.Sin(5 * Mathf.Atan2(offset.y, offset.x));
        });
        // With no spawn columns there are no point spawners; the AroundPlanetSpawner added in
        // extras is the only spawner.
        MapScene.Create(shape, new Color(0.4f, 0.4f, 0.45f), new int[0], new[]
        {
            MapScene.Parallax("Stars", BackgroundLayer.DistributionType.Planar, 0.9f, 25, Vector2.zero, 3),
            MapScene.Parallax("Moon", BackgroundLayer.DistributionType.Single, 0.6f, 10, new Vector2(-20, -32)),
        }, () =>
        {
            var attractor = Build.Object("Gravity Attractor", null, typeof(GravityAttractor));
            attractor.transform.position = centre;
            Build.Set(attractor.GetComponent<GravityAttractor>(), "Force", 18f);
            Build.Set(attractor.GetComponent<GravityAttractor>(), "Radius", 60f);
            var spawner = Prefabs.Part("Spawner", null, centre.x, centre.y, typeof(AroundPlanetSpawner));
            // The spawner's radius of 33 lies 3.5 above the highest ground at 29.5, and inside the
            // attractor's radius of 60.
            Build.Set(spawner.GetComponent<AroundPlanetSpawner>(), "Radius", 33f);
        });
    }

    private static Texture2D Shape(int width, int height, Func<int, int, bool> solid)
    {
        // Writes alpha 1 where solid returns true and 0 elsewhere, the same encoding Hills writes
        // and Create's spawner scan reads.
        var shape = new Texture2D(width, height);
        for (var x = 0; x < width; x++)
            for (var y = 0; y < height; y++)
                shape.SetPixel(x, y, new Color(1, 1, 1, solid(x, y) ? 1 : 0));
        return shape;
    }
}
