/*
 * Base for physics actors that pawns can interact with.
 */
using UnityEngine;

public abstract class InteractiveActor : PhysicActor {
	public abstract void OnInteract(Pawn pawn);
}
