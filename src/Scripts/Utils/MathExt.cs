using System.Collections.Generic;
using UnityEngine;

public static class MathExt
{
    /// <summary>Non-negative remainder: Mod(-1, n) is n - 1.</summary>
    public static int Mod(this int x, int m)
    {
        var r = x % m;
        return r < 0 ? r + m : r;
    }

    /// <summary>Moves <paramref name="last"/> toward <paramref name="value"/>; a sensitivity of 1 or more jumps there.</summary>
    public static float Smooth(float value, float last, float sensitivity)
    {
        return Mathf.Lerp(last, value, sensitivity);
    }

    public static bool Overlap(float aMin, float aMax, float bMin, float bMax)
    {
        return aMin <= bMax && bMin <= aMax;
    }

    /// <summary>0 inside the lower dead zone, rescaled to reach 1 at the upper one; the sign is kept.</summary>
    public static float ApplyDeadZone(float value, float lower, float upper)
    {
        var magnitude = Mathf.Abs(value);
        if (magnitude <= lower)
        {
            return 0;
        }
        return Mathf.Sign(value) * Mathf.Clamp01((magnitude - lower) / (upper - lower));
    }

    public static float LerpSmoothStep(float a, float b, float t)
    {
        t = Mathf.Clamp01(t);
        return Mathf.Lerp(a, b, t * t * (3f - 2f * t));
    }

    /// <summary>0 up to (not including) 1, in steps of <paramref name="step"/>.</summary>
    public static IEnumerable<float> Steps01(float step)
    {
        var count = Mathf.Max(1, Mathf.RoundToInt(1f / step));
        for (var i = 0; i < count; i++)
        {
            yield return i / (float) count;
        }
    }

    public static Vector2 RandVector2(float radius)
    {
        return Random.insideUnitCircle * radius;
    }

    public static bool Approximately(this Vector3 a, Vector3 b)
    {
        return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
    }
}
