/// <summary>
/// PCG32 (XSH RR): a seed and a stream select a reproducible sequence.
/// </summary>
public class PcgRandom
{
    private const ulong Multiplier = 6364136223846793005UL;

    private ulong _state;
    private readonly ulong _increment;

    public PcgRandom(ulong seed, ulong stream)
    {
        _increment = (stream << 1) | 1UL;
        _state = 0;
        Random32();
        _state += seed;
        Random32();
    }

    public uint Random32()
    {
        var old = _state;
        _state = unchecked(old * Multiplier + _increment);
        var xorShifted = (uint) (((old >> 18) ^ old) >> 27);
        var rotation = (int) (old >> 59);
        return (xorShifted >> rotation) | (xorShifted << ((-rotation) & 31));
    }

    /// <summary>Uniform in [min, maxExclusive), without modulo bias.</summary>
    public int Range32(int min, int maxExclusive)
    {
        var bound = (uint) (maxExclusive - min);
        if (bound == 0)
        {
            return min;
        }

        var threshold = (uint) (-bound) % bound;
        while (true)
        {
            var r = Random32();
            if (r >= threshold)
            {
                return min + (int) (r % bound);
            }
        }
    }
}
