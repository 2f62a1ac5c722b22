/*
 * Jetpack is a Wearable that declares no members of its own.
 */
using UnityEngine;

public class Jetpack : Wearable
{
}
