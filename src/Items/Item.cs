/*
 * Declares an abstract, empty base for items, deriving from PhysicActor.
 */
using UnityEngine;

public abstract class Item : PhysicActor
{
}
