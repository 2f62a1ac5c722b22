using UnityEngine;

public class Vest : Wearable
{
	public Vest()
    {
    }
}
