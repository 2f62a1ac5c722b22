using UnityEngine;

public class Helmet : Wearable
{
	public Helmet()
    {
    }
}
