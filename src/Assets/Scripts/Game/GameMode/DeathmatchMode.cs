/// <summary>
/// Classic deathmatch mode: Choose your weapon and shoot everything!
/// </summary>
public class DeathmatchMode : GameMode
{
    /// <summary>
    /// Key in GameModeRegistry. GameInfo also falls back to this mode when a mode id is invalid.
    /// </summary>
    public const string Id = "ffa";
}
