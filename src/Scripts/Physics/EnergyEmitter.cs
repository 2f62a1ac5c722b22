using UnityEngine;

/// <summary>
/// Spreads a total energy over a duration: evenly (Constant) or decaying to zero (Linear).
/// </summary>
public class EnergyEmitter
{
    public enum EmitMode
    {
        Linear,
        Constant
    }

    private float _total;
    private float _duration;
    private float _elapsed;
    private EmitMode _mode;

    public EnergyEmitter()
    {
    }

    public EnergyEmitter(float energy, float duration, EmitMode mode)
    {
        Reset(energy, duration, mode);
    }

    /// <summary>The energy still to emit.</summary>
    public float Energy { get; private set; }

    public bool IsValid
    {
        get { return _total > 0 && _duration > 0; }
    }

    public void Reset(float energy, float duration, EmitMode mode)
    {
        _total = energy;
        _duration = duration;
        _mode = mode;
        _elapsed = 0;
        Energy = energy;
    }

    public void Empty()
    {
        Energy = 0;
    }

    /// <summary>This step's share of the energy; 0 once it is spent.</summary>
    public float GetEnergy(float dt)
    {
        if (Energy <= 0 || !IsValid)
        {
            return 0;
        }

        var share = EmittedAt(_elapsed + dt) - EmittedAt(_elapsed);
        _elapsed += dt;
        if (_elapsed >= _duration || share > Energy)
        {
            share = Energy;
        }

        Energy -= share;
        return share;
    }

    private float EmittedAt(float time)
    {
        var x = Mathf.Clamp01(time / _duration);
        return _mode == EmitMode.Constant ? _total * x : _total * (2 * x - x * x);
    }
}
