using UnityEngine;

public class Mine : ExplosiveProjectile
{
	public Mine()
    {
    }
}
