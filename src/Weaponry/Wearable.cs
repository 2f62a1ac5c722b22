/*
 * Declares an abstract, empty base for wearables, deriving from Equipable.
 */
using UnityEngine;

public abstract class Wearable : Equipable
{
}
