using UnityEngine;

public abstract class Item : PhysicActor
{
	protected Item()
    {
	}
}
