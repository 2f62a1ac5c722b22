using UnityEngine;

/// <summary>
/// A range of values from one end to the other; maps linearly, and clamped, between ranges.
/// </summary>
public class MappedRange
{
    public static readonly MappedRange MinusOneToOne = new MappedRange(-1, 1);
    public static readonly MappedRange ZeroToOne = new MappedRange(0, 1);
    public static readonly MappedRange ZeroToMinusOne = new MappedRange(0, -1);

    private readonly float _from;
    private readonly float _to;

    public MappedRange(float from, float to)
    {
        _from = from;
        _to = to;
    }

    public float MapTo(MappedRange target, float value)
    {
        var t = Mathf.Clamp01((value - _from) / (_to - _from));
        return target._from + t * (target._to - target._from);
    }
}
