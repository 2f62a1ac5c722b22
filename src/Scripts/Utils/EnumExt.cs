/*
 * Enumerates an enum type's values and reads attributes declared on its members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumExt
{
    public static IEnumerable<T> GetValues<T>()
    {
        return Enum.GetValues(typeof(T)).Cast<T>();
    }

    /// <summary>The attribute on the enum member, or null.</summary>
    public static TAttr GetAttribute<TAttr>(this Enum value) where TAttr : Attribute
    {
        // Finds the member by its name; a combined flags value names no single field, so it gives
        // null.
        var member = value.GetType().GetField(value.ToString());
        return member == null ? null : (TAttr) Attribute.GetCustomAttribute(member, typeof(TAttr));
    }
}
