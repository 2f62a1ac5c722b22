using UnityEngine;

public class Grenade : AerodynamicProjectile
{
	public Grenade()
    {
    }
}
