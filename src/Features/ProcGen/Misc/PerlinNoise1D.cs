/*
 * Sums several Noise1D octaves. Each octave has its own stream, doubles the frequency of the
 * previous one and multiplies its amplitude by persistence. For example, persistence 0.5 with 3
 * octaves gives frequencies 1, 2, 4 and amplitudes 1, 0.5, 0.25, so At reaches at most 1.75.
 */
using System.Linq;
using UnityEngine;

public class PerlinNoise1D : INoise
{
    private class Octave
    {
        private Noise1D _noise;
        private float _frequency;
        private float _amplitude;

        public Octave(int idx, ulong seed, ulong baseStream, int width, float persistence)
        {
            // Octave idx uses stream baseStream + idx, so the octaves take consecutive streams
            // starting at baseStream.
            _noise = new Noise1D(seed, baseStream + (ulong)idx, width);
            _frequency = Mathf.Pow(2, idx);
            _amplitude = Mathf.Pow(persistence, idx);
        }

        public float At(float x)
        {
            return _noise.At(x * _frequency) * _amplitude;
        }

        public float RawAt(int x)
        {
            // The frequency is a power of two of at least 1, so x times it is a whole number. The
            // result is the unsmoothed table value, scaled by amplitude.
            return _noise.RawAt((int)(x * _frequency)) * _amplitude;
        }
    }

    private readonly Octave[] _octaves;

    public PerlinNoise1D(ulong seed, ulong baseStream, int width, float persistence, int octaves)
    {
        _octaves = new Octave[octaves];

        for (int i = 0; i < octaves; ++i)
        {
            _octaves[i] = new Octave(i, seed, baseStream, width, persistence);
        }
    }

    /// <summary>
    /// Equal to the octave count, one stream per octave.
    /// </summary>
    public ulong UsedStreams
    {
        get { return (ulong)_octaves.LongLength; }
    }

    public float At(float x)
    {
        return _octaves.Sum(o => o.At(x));
    }

    public float RawAt(int x)
    {
        return _octaves.Sum(o => o.RawAt(x));
    }
}
