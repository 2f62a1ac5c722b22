/*
 * An item with an owner pawn and an equipped flag. Assigning a new value to the flag calls OnEquip
 * once with that value, and repeating the same value does nothing. The Update and FixedUpdate
 * overrides run the base item first, then the equipped hooks, but only while the item is equipped.
 */
using UnityEngine;

/// <summary>
/// An item a pawn carries: it has an owner, and runs its equipped updates while equipped.
/// </summary>
public abstract class Equipable : Item
{
    public bool CanUseUnderwater;

    public Sprite Icon;

    private bool _equipped;

    public Pawn Owner { get; set; }

    public bool Equipped
    {
        get { return _equipped; }
        set
        {
            if (_equipped == value)
            {
                return;
            }
            _equipped = value;
            OnEquip(value);
        }
    }

    protected virtual void OnEquip(bool equipped)
    {
    }

    protected virtual void UpdateEquipped()
    {
    }

    protected virtual void FixedUpdateEquipped()
    {
    }

    protected override void Update()
    {
        base.Update();
        if (Equipped)
        {
            UpdateEquipped();
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (Equipped)
        {
            FixedUpdateEquipped();
        }
    }
}
