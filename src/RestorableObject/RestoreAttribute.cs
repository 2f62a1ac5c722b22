/*
 * Declares restore categories and cycles, and an attribute that marks fields and properties with
 * one of them or with none.
 */
using System;

namespace RestorableObject
{
    public enum RestoreCategory
    {
        Persistent,
        Realtime
    }

    public enum Cycle
    {
        Mission,
        Journey
    }

    /// <summary>
    /// Marks state that a reused (pooled) object must have restored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RestoreAttribute : Attribute
    {
        public RestoreAttribute()
        {
        }

        /// <summary>
        /// The int form casts its number to RestoreCategory: 0 is Persistent and 1 is Realtime.
        /// </summary>
        public RestoreAttribute(int category) : this((RestoreCategory) category)
        {
        }

        public RestoreAttribute(RestoreCategory category)
        {
        }

        public RestoreAttribute(Cycle cycle)
        {
        }
    }
}
