using UnityEngine;

public class Jetpack : Wearable
{
	public Jetpack()
    {
    }
}
