using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as host/ does, in a fresh engine with its own user data, and plays it by keys and frames.
/// </summary>
public static class Play
{
    private static string _data;

    public static void Start(string scene = "Intro", bool splash = true)
    {
        // Every Start gets a new folder, so settings saved by an earlier test never leak in.
        // Restart keeps this folder.
        _data = Path.Combine(Path.GetTempPath(), "bunnies-tests", Guid.NewGuid().ToString("N"));
        Restart(scene, splash);
    }

    /// <summary>Starts the program again with the same user data.</summary>
    public static void Restart(string scene = "Main Menu", bool splash = false)
    {
        Host.Reset(_data);
        // Set through reflection on the private static field, before the scene loads.
        typeof(MainCanvas).GetField("_splash", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, splash);
        Scenes.Register();
        Host.LoadScene(scene);
    }

    public static void Key(KeyCode key, int waitAfter = 0)
    {
        Host.Tap(key);
        Host.Step(waitAfter);
    }

    public static void Wait(float seconds)
    {
        // Frames at 60 per second, rounded up: Wait(2.5f) steps 150 frames and Wait(0.5f) steps
        // 30.
        Host.Step(Mathf.CeilToInt(seconds * 60));
    }

    public static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    public static GameObject Selected
    {
        get { return EventSystem.current ? EventSystem.current.currentSelectedGameObject : null; }
    }

    /// <summary>The texts shown under an object, in hierarchy order.</summary>
    public static string[] Texts(Component root)
    {
        // Empty texts are dropped, so blank labels do not shift the expected arrays.
        return root.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t.Length > 0).ToArray();
    }

    /// <summary>The view that the main canvas shows.</summary>
    public static MenuView View
    {
        // Exactly one view is expected at a time. This is null when none is shown and throws when
        // two are.
        get { return UnityEngine.Object.FindObjectsOfType<MenuView>().SingleOrDefault(); }
    }
}
