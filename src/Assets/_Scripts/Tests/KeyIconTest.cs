/*
 * Holds a serialized KeyIcon reference in a component whose Update is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyIconTest : MonoBehaviour
{
	[SerializeField] KeyIcon _icon;

	void Update()
	{
	}
}
