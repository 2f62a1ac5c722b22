/// <summary>
/// Game mode under the "team" id that adds nothing to the base GameMode.
/// </summary>
public class TeamDeathmatchMode : GameMode
{
	public const string Id = "team";
}
