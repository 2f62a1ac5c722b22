/*
 * Manages a pawn's weapons as a list, where the current and previous equipped weapons are stored
 * as positions in that list and -1 means none. Add either parents a new weapon under the weapon
 * slot or, when a weapon with the same Id is already held, merges ammo into it and kills the new
 * copy; the first weapon stored is equipped at once. Every switch (quick, next, previous, last
 * added) goes through EquipWeapon, which deactivates the old weapon before activating the new one.
 * TakeEquipables and Clear unequip first, then detach or kill every stored weapon and empty the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class PawnInventory
{
    private readonly Pawn _pawn;
    private readonly Transform _weaponSlot;
    private readonly List<Weapon> _weapons = new List<Weapon>();
    /// <summary>
    /// Index equipped before the most recent EquipWeapon change; QuickWeapon uses it to toggle
    /// back.
    /// </summary>
    private int _lastWeaponId = -1;
    private int _currentWeaponId = -1;

    public PawnInventory(Pawn pawn, Transform weaponSlot)
    {
        _pawn = pawn;
        _weaponSlot = weaponSlot;
    }

    public ReadOnlyCollection<Weapon> Weapons
    {
        get { return _weapons.AsReadOnly(); }
    }

    public int CurrentWeaponId
    {
        get { return _currentWeaponId; }
    }

    /// <summary>
    /// Direction of the last switch: 1 after NextWeapon, -1 after PrevWeapon, 0 after a quick
    /// switch or Clear.
    /// </summary>
    public int LastCycleOffset { get; private set; }

    public Weapon CurrentWeapon
    {
        get
        {
            // Any out-of-range index, including -1, reads as nothing equipped, which lets
            // EquipWeapon accept any id.
            if (_currentWeaponId < 0 || _currentWeaponId >= _weapons.Count)
            {
                return null;
            }
            return _weapons[_currentWeaponId];
        }
    }

    /// <summary>
    /// List index that QuickWeapon toggles to.
    /// </summary>
    public int QuickWeaponID;

    public List<Equipable> TakeEquipables()
    {
        var result = new List<Equipable>();

        // Unequipping first clears the pawn's weapon reference so it never points at a weapon that
        // has just been handed out.
        EquipWeapon(-1);
        Take(_weapons, result);

        return result;
    }

    /// <summary>
    /// Detaches each item from its owner and the hierarchy, deactivates it, moves it into result,
    /// then empties the source list.
    /// </summary>
    protected void Take<T>(List<T> equipables, List<Equipable> result) where T : Equipable
    {
        foreach (var equipable in equipables)
        {
            equipable.Owner = null;
            equipable.transform.parent = null;
            if (equipable.gameObject.activeSelf)
            {
                equipable.gameObject.SetActive(false);
            }
            result.Add(equipable);
        }
        equipables.Clear();
    }

    public void Clear()
    {
        _lastWeaponId = -1;
        LastCycleOffset = 0;

        EquipWeapon(-1);
        Clear(_weapons);
    }

    protected void Clear<T>(List<T> equipables) where T : Equipable
    {
        foreach (var equipable in equipables)
        {
            equipable.Kill();
        }
        equipables.Clear();
    }

    public void EquipWeapon(int id)
    {
        if (_currentWeaponId == id)
        {
            return;
        }

        // The old weapon is fully unequipped before the index changes, so the pawn is never left
        // holding two weapons.
        var previousWeapon = CurrentWeapon;
        if (previousWeapon)
        {
            previousWeapon.Equipped = false;
            _pawn.SetWeapon(null);
            previousWeapon.gameObject.SetActive(false);
        }

        // The previous index is recorded even if the new id turns out to be invalid or is refused
        // below.
        _lastWeaponId = _currentWeaponId;
        _currentWeaponId = id;

        var newWeapon = CurrentWeapon;
        if (newWeapon)
        {
            if (!_pawn.IsAlive)
            {
                Debug.LogWarning("Dead cannot equip a weapon");
                // The old weapon is already unequipped, so a dead pawn ends with nothing equipped.
                _currentWeaponId = -1;
                return;
            }

            newWeapon.gameObject.SetActive(true);
            _pawn.SetWeapon(newWeapon);
            newWeapon.Equipped = true;
        }
    }

    public void QuickWeapon()
    {
        // When the quick weapon is already in hand, this returns to the previously equipped one,
        // but only if there was one.
        if (_currentWeaponId == QuickWeaponID)
        {
            if (_lastWeaponId >= 0)
            {
                LastCycleOffset = 0;
                EquipWeapon(_lastWeaponId);
            }
        }
        else
        {
            LastCycleOffset = 0;
            EquipWeapon(QuickWeaponID);
        }
    }

    public void NextWeapon()
    {
        if (_weapons.Count == 0)
        {
            return;
        }
        LastCycleOffset = 1;
        WeaponCycle(LastCycleOffset);
    }

    public void PrevWeapon()
    {
        if (_weapons.Count == 0)
        {
            return;
        }
        LastCycleOffset = -1;
        WeaponCycle(LastCycleOffset);
    }

    private void WeaponCycle(int offset)
    {
        // With nothing equipped, cycling starts at index 0 whatever the direction.
        int id = 0;
        if (_currentWeaponId >= 0)
        {
            id = MathExt.Mod((_currentWeaponId + offset), _weapons.Count);
        }
        EquipWeapon(id);
    }

    public void Add(Equipable equipable)
    {
        if (!_pawn.IsAlive)
        {
            Debug.LogWarning("Dead cannot receive an item");
            return;
        }

        if (equipable == null)
        {
            Debug.LogWarning("Invalid equipable");
            return;
        }
        if (!equipable.IsAlive)
        {
            Debug.LogWarning("Equipable should be alive " + equipable);
            return;
        }

        // Owner is set and the object hidden before the type check, so an equipable that is not a
        // Weapon is owned but stored in no list.
        equipable.Owner = _pawn;
        if (equipable.gameObject.activeSelf)
        {
            equipable.gameObject.SetActive(false);
        }

        var weapon = equipable as Weapon;
        if (weapon)
        {
            Add(weapon);
        }
    }

    private void Add(Weapon newWeapon)
    {
        // Duplicates are matched by weapon Id, not by reference.
        var oldWeapon = _weapons.Find(w => w.Id == newWeapon.Id);
        if (oldWeapon)
        {
            var shootingWeapon = oldWeapon as ShootingWeapon;
            if (shootingWeapon)
            {
                // Ammo from the new copy goes into the weapon already held, and the copy is then
                // destroyed.
                shootingWeapon.RefillAmmo((ShootingWeapon)newWeapon);
            }
            newWeapon.Kill();
        }
        else
        {
            newWeapon.transform.parent = _weaponSlot;
            newWeapon.transform.localPosition = Vector3.zero;
            newWeapon.transform.localRotation = Quaternion.identity;
            newWeapon.transform.localScale = Vector3.one;
            _weapons.Add(newWeapon);

            // The first weapon added is equipped automatically.
            if (_weapons.Count == 1)
            {
                EquipWeapon(0);
            }
        }

        // Called in both branches, including when newWeapon has just been killed as a duplicate.
        _pawn.OnTake(newWeapon);
    }

    public void EquipLastAdded()
    {
        // With an empty list this passes -1, which unequips.
        EquipWeapon(_weapons.Count - 1);
    }
}
