using System.Collections.Generic;

/// <summary>
/// A device whose inputs keep one <see cref="ScalarInputState"/> each, updated once a frame.
/// </summary>
public abstract class BaseInputDevice
{
    private readonly Dictionary<InputType, ScalarInputState> _states = new Dictionary<InputType, ScalarInputState>();

    public abstract InputSource SourceType { get; }

    public bool IsAttached { get; protected set; }

    public bool IsUsable { get; protected set; }

    public bool IsGamepad
    {
        get { return SourceType == InputSource.Pad; }
    }

    protected void Add(InputType input)
    {
        if (!_states.ContainsKey(input))
        {
            _states.Add(input, new ScalarInputState());
        }
    }

    public void UpdateStatus()
    {
        UpdateCommonState();
        CheckIfAttached();
        foreach (var pair in _states)
        {
            UpdateState(pair.Key, pair.Value);
        }
    }

    /// <summary>The input's state; an input the device lacks gives an empty state.</summary>
    public ScalarInputState GetState(InputType input)
    {
        ScalarInputState state;
        return _states.TryGetValue(input, out state) ? state : ScalarInputState.Empty;
    }

    protected abstract void UpdateCommonState();

    protected abstract void CheckIfAttached();

    protected abstract void UpdateState(InputType input, ScalarInputState nextState);

    /// <summary>Sets a state from its new value, deriving down and up from the previous frame.</summary>
    protected static void UpdateFromValue(ScalarInputState nextState, float value, float rawValue)
    {
        var wasHeld = nextState.IsHeld;
        var isHeld = value != 0;
        nextState.Update(isHeld, !isHeld && wasHeld, isHeld && !wasHeld, value, rawValue);
    }
}
