using UnityEngine;

public static class RectExt
{
    /// <summary>True if inner lies within outer, borders included (Rect.Contains takes points only).</summary>
    public static bool Contains(this Rect outer, Rect inner)
    {
        return inner.xMin >= outer.xMin && inner.xMax <= outer.xMax && inner.yMin >= outer.yMin && inner.yMax <= outer.yMax;
    }
}
