/*
 * Serializable integer range edited in the inspector. Generate asks rng.Range32 for a value
 * between _min and _max + 1.
 */
using UnityEngine;

[System.Serializable]
public struct GenRange
{
    [SerializeField]
    private int _min;

    [SerializeField]
    private int _max;

    public GenRange(int min, int max)
    {
        _min = min;
        _max = max;
    }

    public int Generate(PcgRandom rng)
    {
        return rng.Range32(_min, _max + 1);
    }
}
