/*
 * An inventory crate carries a set of equipables that it hides and parents to itself. It hands
 * them over to a pawn on pickup. If the crate dies with items still inside, it destroys them and
 * remembers how many there were. Its explosion then grows with that count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class InventoryCrate : Crate
{
    private readonly List<Equipable> _equipables = new List<Equipable>();

    [SerializeField]
    protected float ItemCountAddPower = 0.25f;

    [Restore]
    private int _lastItemCount = 0;

    public ReadOnlyCollection<Equipable> Equipables
    {
        get { return _equipables.AsReadOnly(); }
    }

    protected override Explosion GetExplosion(BasePlayerInfo player)
    {
        var explosion = base.GetExplosion(player);

        // With ExplosionPower 1 and ItemCountAddPower 0.25, a crate that died holding 4 items
        // explodes with power 1 + 0.25 × 4 = 2. The ground amount follows the power.
        explosion.Power += ItemCountAddPower*_lastItemCount;
        explosion.GroundAmount = explosion.Power;

        return explosion;
    }

    public override void OnInteract(Pawn pawn)
    {
        foreach (var equipable in _equipables)
        {
            pawn.Inventory.Add(equipable);
        }

        // The list is emptied after handing the items over, so the Clear in OnDie will not kill
        // items the pawn now owns.
        _equipables.Clear();

        base.OnInteract(pawn);
    }

    public void Put(List<Equipable> newEquipables)
    {
        // Any items already inside are killed before the new set replaces them.
        Clear();

        _equipables.AddRange(newEquipables);

        foreach (var equipable in _equipables)
        {
            // Items are detached from their owner, parented to the crate and deactivated, so they
            // ride along hidden until they are picked up.
            equipable.Owner = null;
            equipable.transform.parent = transform;

            if (equipable.gameObject.activeSelf == true)
            {
                equipable.gameObject.SetActive(false);
            }
        }
    }

    private void Clear()
    {
        foreach (var equipable in _equipables)
        {
            equipable.Kill();
        }

        _equipables.Clear();
    }

    protected override void OnDie()
    {
        // The count must be taken before Clear empties the list. The explosion built later reads
        // it to scale its power.
        _lastItemCount = _equipables.Count;

        Clear();

        base.OnDie();
    }
}
