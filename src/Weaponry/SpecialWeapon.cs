/*
 * SpecialWeapon is an abstract Weapon that declares no members of its own.
 */
using UnityEngine;

public abstract class SpecialWeapon : Weapon
{
}
