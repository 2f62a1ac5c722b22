/// <summary>
/// Lists where input comes from, numbered consecutively from KeyboardMouse at 0.
/// </summary>
public enum InputSource
{
	KeyboardMouse = 0,
	KeyboardOnly,
	Pad,
	AI,
	None,
}
