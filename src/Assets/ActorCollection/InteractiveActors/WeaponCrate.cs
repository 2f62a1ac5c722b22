/*
 * On spawn, the weapon crate picks a weapon index by weighted random draw from the spawner's
 * probability list. On pickup, it creates that weapon and adds it to the pawn's inventory. If the
 * draw fails it stores -1, and pickup then gives no weapon.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeaponCrate : Crate
{
    [Restore]
    private int _weaponId = -1;

    public override void OnSpawn()
    {
        base.OnSpawn();
        // CrateSpawner must be set before OnSpawn runs, since the weights are read from it here.
        _weaponId = GetRandomWeaponID(CrateSpawner.WeaponProbabilities);
    }

    public override void OnInteract(Pawn pawn)
    {
        // An index of -1 means no weapon was drawn; the crate is still consumed by the base call.
        if (_weaponId >= 0)
        {
            var weapon = CollectionManager.ActorCollection.Create<Weapon>(_weaponId);

            pawn.Inventory.Add(weapon);
        }

        base.OnInteract(pawn);
    }

    private int GetRandomWeaponID(List<float> probabilities)
    {
        //draw random weapon from a list of weights

        float weightsCount = probabilities.Sum();

        if (weightsCount <= 0.0f)
        {
            Debug.LogWarning("Invalid probabilities");
        }

        // Example: with weights [1, 3] the sum is 4. A draw of 2.5 is not below the first running
        // total of 1, but it is below 4, so index 1 is returned.
        float rand = Random.Range(0, weightsCount);

        float accumulator = 0.0f;

        for (int i = 0; i < probabilities.Count; i++)
        {
            accumulator += probabilities[i];

            if (rand < accumulator)
            {
                return (i);
            }
        }

        // This is reached when no running total exceeds the draw. For instance, all-zero weights
        // give a sum of 0, the draw is 0 and 0 < 0 never holds.
        return (-1);
    }
}
