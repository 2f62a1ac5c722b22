/// <summary>
/// Gives an overrideable object a name and a version through two read-only properties.
/// </summary>
public interface IOverrideable
{
	string OverrideName { get; }
	uint OverrideVersion { get; }
}
