/*
 * Marker attribute with no members; only its presence on a target matters.
 */
using System;

public class ModifierKeyAttribute : Attribute
{
}
