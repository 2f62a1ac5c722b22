/// <summary>User data that overrides an <see cref="ICustomOverrideable"/>'s values.</summary>
public interface IOverride
{
}
