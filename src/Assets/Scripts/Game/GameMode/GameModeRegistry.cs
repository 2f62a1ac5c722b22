/*
 * Holds the table of game modes. The static constructor registers each mode under its string id,
 * and visible modes also go into a list whose order gives the numeric index used by settings.
 * Cinematic is stored under the empty id with no class, so GameInfo can detect it by reference.
 * Unknown ids and out-of-range indexes return null.
 */
using System.Collections.Generic;

public class GameModeMeta
{
    public readonly string Id;
    public readonly string Name;
    public readonly System.Type Class;
    public readonly bool Visible;

    public GameModeMeta(System.Type @class, string id, string name, bool visible)
    {
        Name = name;
        Class = @class;
        Visible = visible;
        Id = id;
    }
}

public static class GameModeRegistry
{
    public static readonly GameModeMeta Cinematic;

    private static readonly Dictionary<string, GameModeMeta> ById;
    private static readonly List<GameModeMeta> ByIndex;

    static GameModeRegistry()
    {
        // Has no class, so it can only be detected by reference, never attached as a component.
        Cinematic = new GameModeMeta(null, string.Empty, "Cinematic Mode", false);

        ById = new Dictionary<string, GameModeMeta>();
        ByIndex = new List<GameModeMeta>();

        ById[string.Empty] = Cinematic;

        // Visible indexes follow this order: Deathmatch is 0 and Gun Game is 1. The hidden modes
        // can be reached only by id.
        Add<DeathmatchMode>(DeathmatchMode.Id, "Deathmatch");
        Add<GunGameMode>(GunGameMode.Id, "Gun Game");
        Add<TrainingMode>(TrainingMode.Id, "Training", false);
        Add<GetTheCarrotMode>(GetTheCarrotMode.Id, "Get the Carrot!", false);
        Add<TeamDeathmatchMode>(TeamDeathmatchMode.Id, "Team Deathmatch", false);
    }

    private static void Add<T>(string id, string name, bool visible = true)
        where T : GameMode
    {
        var meta = new GameModeMeta(typeof(T), id, name, visible);
        // A repeated id replaces the earlier entry in ById, but a visible duplicate would stay in
        // ByIndex twice.
        ById[id] = meta;
        if (meta.Visible) ByIndex.Add(meta);
    }

    public static GameModeMeta GetVisible(int index)
    {
        return index < 0 || index >= ByIndex.Count ? null : ByIndex[index];
    }

    public static GameModeMeta Get(string id)
    {
        GameModeMeta meta;
        return id != null && ById.TryGetValue(id, out meta) ? meta : null;
    }

    public static IEnumerable<GameModeMeta> GetAllVisible()
    {
        // Returns the live list itself, typed as IEnumerable.
        return ByIndex;
    }
}
