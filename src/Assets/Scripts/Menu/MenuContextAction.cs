/// <summary>
/// Lists menu actions in three groups: general, lobby and map selector. MenuSlider passes Next to
/// PlaySound.
/// </summary>
public enum MenuContextAction
{
	None,

	Confirm = 0x1,
	Select = 0x2,
	Cancel = 0x4,
	Back = 0x5,
	CancelBinding = 0x6,
	BackSpecial = 0x7,
	ResetToDefaults = 0x08,

	// Lobby Actions
	Join = 0x9,
	Ready = 0x0A,
	CancelReady = 0x0B,

	// Map Selector
	Previous = 0x0C,
	Next = 0x0D,
}
