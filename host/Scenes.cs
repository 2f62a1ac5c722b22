using Nimbus.MapEditing;
using UnityEngine;

/// <summary>
/// The scenes in build order, as the Unity player would load them: 0 intro, 1 main menu, the maps, then the debug scenes.
/// </summary>
public static class Scenes
{
    /// <summary>The mode a map started directly plays, as GameInfo's _debugGameMode; null keeps the scene's.</summary>
    public static string DebugGameMode;

    public static void Register()
    {
        Prefabs.CollisionMatrix();
        Maps.CollisionMatrix();
        Host.RegisterScene("Intro", MenuScene.Create);
        Host.RegisterScene("Main Menu", MenuScene.Create);
        var maps = MapList.GetMaps();
        Host.RegisterScene(maps[0], () => Map(MapScene.Hills));
        Host.RegisterScene(maps[1], () => Map(Maps.Lagoon));
        Host.RegisterScene(maps[2], () => Map(Maps.Planet));
        Host.RegisterScene("Procedural Generation", DebugScenes.ProcGen);
        Host.RegisterScene("Vertex Tool", DebugScenes.VertexTool);
    }

    private static void Map(System.Action build)
    {
        build();
        if (DebugGameMode != null)
            Build.Set(Object.FindObjectOfType<GameInfo>(), "_debugGameMode", DebugGameMode);
    }
}
