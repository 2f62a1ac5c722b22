/*
 * Builds a closed terrain outline. A noise-driven surface spans width columns centred on x = 0,
 * then two bottom corners at bottomLevel are added and the curve is closed. Each column adds one
 * control point from raw noise and eleven points from smoothed noise. usePerlin chooses between a
 * single Noise1D and PerlinNoise1D. Heights are noise times scale, plus groundLevel.
 */
using UnityEngine;

public class TerrainGen
{
    /// <summary>
    /// With i running from 0 to Steps inclusive, each column gets 11 samples at t = 0, 0.1, …, 1.
    /// </summary>
    private const int Steps = 10;

    private readonly ulong _seed;
    private readonly int _width;
    private readonly float _bottomLevel;
    private readonly float _groundLevel;
    private readonly float _scale;
    private readonly bool _usePerlin;
    private readonly float _persistence;
    private readonly int _octaves;

    /// <summary>
    /// Not readonly: MakeNoise advances it past the streams the new noise uses.
    /// </summary>
    private ulong _stream;

    public Curve Curve { get; private set; }

    public TerrainGen(
        ulong seed,
        ulong stream,
        int width,
        float groundLevel,
        float bottomLevel,
        float scale,
        bool usePerlin,
        float persistence,
        int octaves)
    {
        _seed = seed;
        _stream = stream;
        _usePerlin = usePerlin;

        _width = width;
        _bottomLevel = bottomLevel;
        _groundLevel = groundLevel;
        _scale = scale;
        _persistence = persistence;
        _octaves = octaves;

        this.Curve = new Curve();
        AddCurvePoints();
    }

    private void AddCurvePoints()
    {
        var noise = MakeNoise();
        for (int i = 0; i < _width; ++i)
        {
            AddCurvePoint(noise, i, _groundLevel);
        }

        // The right corner comes first, then the left, so the outline runs from the right end of
        // the surface down and across the bottom before Close.
        this.Curve.AddBoth(new Vector3(_width / 2f, _bottomLevel));
        this.Curve.AddBoth(new Vector3(-_width / 2f, _bottomLevel));
        this.Curve.Close();
    }

    private void AddCurvePoint(INoise noise, float x, float y)
    {
        AddControl(noise, x, y);
        for (int i = 0; i <= Steps; ++i)
        {
            float step = ((float)i) / Steps;
            Add(noise, x, y, step);
        }
    }

    private void AddControl(INoise noise, float x, float y)
    {
        // Shifts x by half the width. For example, with width 20, column 0 sits at -10 and column
        // 19 at 9.
        float newX = x - _width / 2f;
        // Control points use raw, unsmoothed noise at the integer column. Add uses smoothed,
        // interpolated At, so the two can sit at different heights.
        float newY = noise.RawAt((int)x) * _scale + y;
        this.Curve.AddControl(new Vector3(newX, newY));
    }

    private void Add(INoise noise, float x, float y, float t)
    {
        // The t = 1 sample of column i falls at the same x as the t = 0 sample of column i + 1.
        float newX = x + t - _width / 2f;
        float newY = noise.At(x + t) * _scale + y;
        this.Curve.Add(new Vector3(newX, newY));
    }

    private INoise MakeNoise()
    {
        INoise noise;
        if (_usePerlin)
        {
            noise = new PerlinNoise1D(_seed, _stream, _width, _persistence, _octaves);
        }
        else
        {
            noise = new Noise1D(_seed, _stream, _width);
        }

        _stream += noise.UsedStreams;

        return noise;
    }
}
