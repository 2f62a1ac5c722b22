/// <summary>
/// Adds nothing to RaytracingWeapon; it inherits all of its firing, reloading and recoil behaviour.
/// </summary>
public class AssaultRifle : RaytracingWeapon
{
}
