/// <summary>
/// Adds nothing to LaunchingWeapon; every launch comes from the base class.
/// </summary>
public class GroundThrower : LaunchingWeapon
{
}
