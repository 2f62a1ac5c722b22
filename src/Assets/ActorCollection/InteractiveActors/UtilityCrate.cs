/*
 * Crate with no behaviour beyond the base Crate pickup and explosion.
 */
using UnityEngine;

public class UtilityCrate : Crate
{
}
