/*
 * Heals the pawn by the gap between its initial and current health, then is consumed as a crate.
 */
using UnityEngine;

public class HealingCrate : Crate
{
    public override void OnInteract(Pawn pawn)
    {
        pawn.ApplyHealing(pawn.InitialHealth - pawn.Health);

        base.OnInteract(pawn);
    }
}
