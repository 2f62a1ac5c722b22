/*
 * BunnyTester is a debug component that gives its Bunny weapons once, on the first Update after
 * each enable, and can apply a set amount of damage on request. With FullMetalJacket it adds every
 * weapon the collection creates; otherwise it adds the weapon for each listed id and warns about
 * ids that yield none.
 */
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

[RequireComponent(typeof(Bunny))]
public class BunnyTester : DebugTool
{
    public bool FullMetalJacket;
    public int[] CustomWeaponIDs;

    public float DamageAmount = 1;

    private bool _spawned;

    private Bunny Bunny
    {
        // The Bunny is looked up on every access rather than cached.
        get { return GetComponent<Bunny>(); }
    }

    private CollectionManager CollectionManager
    {
        get { return Singleton<CollectionManager>.Find(); }
    }

    private void OnEnable()
    {
        _spawned = false;
    }

    private void SetWeapons()
    {
        // A dead bunny gets nothing, and since Update still marks _spawned, no retry happens until
        // the component is re-enabled.
        if (!Bunny.IsAlive)
        {
            return;
        }

        if (FullMetalJacket)
        {
            // add all available weapons
            var weapons = CollectionManager.ActorCollection.Create<Weapon>(false);
            // FullMetalJacket takes precedence; CustomWeaponIDs are ignored when it is set.
            if (weapons.Length > 0)
            {
                foreach (var weapon in weapons)
                {
                    Bunny.Inventory.Add(weapon);
                }
            }
        }
        else if (CustomWeaponIDs != null && CustomWeaponIDs.Length > 0)
        {
            // add specific weapons
            foreach (var id in CustomWeaponIDs)
            {
                // Each id creates its own instance, so a repeated id adds the weapon twice.
                var weapon = CollectionManager.ActorCollection.Create<Weapon>(id, false);
                if (weapon)
                {
                    Bunny.Inventory.Add(weapon);
                }
                else
                {
                    Debug.LogWarning("Invalid weapon id " + id);
                }
            }
        }
    }

    void Update()
    {
        if (!_spawned)
        {
            SetWeapons();

            _spawned = true;
        }
    }

    public void Damage()
    {
        Bunny.ApplyDamage(DamageAmount);
    }
}
