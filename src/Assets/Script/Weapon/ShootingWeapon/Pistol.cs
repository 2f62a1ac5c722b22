/// <summary>
/// Adds nothing to RaytracingWeapon; all of its shots come from the base class.
/// </summary>
public class Pistol : RaytracingWeapon
{
}
