/*
 * Produces one-dimensional value noise from a fixed table of width values in [0, 1], all drawn
 * from one PcgRandom at construction. Integer positions wrap around the table. Each one is
 * smoothed by averaging it with its neighbours, and At blends the two smoothed values on either
 * side of a fractional x.
 */
using System;
using UnityEngine;

public class Noise1D : INoise
{
    private readonly float[] _rawNoise;
    private readonly int _width;

    public Noise1D(PcgRandom rng, int width)
    {
        _width = width;
        _rawNoise = new float[width];

        for (int i = 0; i < width; ++i)
        {
            _rawNoise[i] = (float)rng.Random32() / uint.MaxValue;
        }
    }

    public Noise1D(UInt64 seed, UInt64 stream, int width)
        : this(new PcgRandom(seed, stream), width)
    {}

    /// <summary>
    /// Reports one stream consumed, so callers that hand out streams, such as TerrainGen, can
    /// advance past it.
    /// </summary>
    public UInt64 UsedStreams
    {
        get { return 1; }
    }

    public float At(float x)
    {
        // For x = 2.5, x0 = 2 and t = 0.5, blending SmoothAt(2) and SmoothAt(3). The cast
        // truncates toward zero, so for x = -0.5, x0 is 0 and t is -0.5.
        int x0 = (int)x;
        float y0 = SmoothAt(x0);
        float y1 = SmoothAt(x0 + 1);

        float t = x - x0;
        return MathExt.LerpSmoothStep(y0, y1, t);
    }

    public float RawAt(int x)
    {
        return _rawNoise[MathExt.Mod(x, _width)];
    }

    /// <summary>
    /// A three-tap average with wrapping. For example, with width 10, x = 0 averages the raw values
    /// at 9, 0 and 1.
    /// </summary>
    private float SmoothAt(int x)
    {
        int l = MathExt.Mod(x - 1, _width);
        int r = MathExt.Mod(x, _width);
        int rr = MathExt.Mod(x + 1, _width);

        return (RawAt(l) + RawAt(r) + RawAt(rr)) / 3f;
    }
}
