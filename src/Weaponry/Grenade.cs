using UnityEngine;

/// <summary>
/// Grenade adds nothing to AerodynamicProjectile; it uses the inherited flight behaviour.
/// </summary>
public class Grenade : AerodynamicProjectile
{
}
