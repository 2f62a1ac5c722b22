/*
 * Mine is an ExplosiveProjectile that declares no members of its own.
 */
using UnityEngine;

public class Mine : ExplosiveProjectile
{
}
