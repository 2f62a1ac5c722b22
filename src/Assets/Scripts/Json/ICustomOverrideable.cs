/// <summary>
/// Extends IOverrideable so an object can create an IOverride and copy its state into and out of
/// one.
/// </summary>
public interface ICustomOverrideable : IOverrideable
{
	IOverride CreateOverride();
	void CopyToOverride(IOverride rawUserData);
	void CopyFromOverride(IOverride rawUserData);
}
