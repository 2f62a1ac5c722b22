/*
 * Mutable snapshot of one input: held, down and up flags plus scaled and raw values. Callers
 * overwrite it through Update. The shared Empty instance is built with updates disabled, so it
 * stands for no input and throws if anything tries to change it.
 */
using System;
using UnityEngine;

/// <summary>
/// Represents the state of an input type, including raw value, value scaled by controller settings, and state information like button down, etc.
/// </summary>
public class ScalarInputState
{
    private readonly bool _allowUpdates;
    
    public ScalarInputState() : this(true)
    {
    }
    
    private ScalarInputState(bool allowUpdates)
    {
        _allowUpdates = allowUpdates;
    }
    
    public static readonly ScalarInputState Empty = new ScalarInputState(allowUpdates: false);
        
    public bool IsHeld { get; private set; }
    public bool IsUp { get; private set; }
    public bool IsDown { get; private set; }
    public float Value { get; private set; }
    public float RawValue { get; private set; }
    
    /// <summary>
    /// RawValue plays no part here, and Value only needs to be within Mathf.Approximately of zero.
    /// </summary>
    public bool IsZero { get { return !IsHeld && !IsUp && !IsDown && Mathf.Approximately(Value, 0.0f); } }
    
    public void Clear()
    {
        // Routed through Update, so clearing Empty throws as well.
        Update(false, false, false, 0, 0);
    }
    
    public void Update(bool isHeld, bool isUp, bool isDown, float value, float rawValue)
    {
        if (!_allowUpdates)
        {
            throw new InvalidOperationException("Cannot modify ScalarInputState.Empty");
        }
        IsHeld = isHeld;
        IsDown = isDown;
        IsUp = isUp;
        Value = value;
        RawValue = rawValue;
    }
    
    public void Update(ScalarInputState other)
    {
        Update(other.IsHeld, other.IsUp, other.IsDown, other.Value, other.RawValue);
    }
}
