using UnityEngine;

/// <summary>
/// A weapon that slashes along the aim: sharp edges cut, blunt ones bash; both chop the ground.
/// </summary>
public class MeleeWeapon : Weapon
{
    public enum Edge
    {
        Sharp,
        Blunt
    }

    [SerializeField] protected Edge EdgeType = Edge.Sharp;
    [SerializeField] protected float Range = 1.5f;
    [SerializeField] protected float Radius = 0.2f;
    [SerializeField] protected float GroundRemove = 0.3f;

    protected override void Fire(float time)
    {
        DestructionManager.Apply(new RaySlash
        {
            EventTime = time,
            Player = Owner.PawnController.PlayerInfo,
            Owner = Owner,
            Ray = new Ray2D(Owner.Origin, Owner.AimDirection),
            Range = Range,
            Power = Power,
            Radius = Radius,
            GroundRemove = GroundRemove,
            Edge = EdgeType
        });
    }
}
