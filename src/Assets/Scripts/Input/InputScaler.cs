/*
 * Holds per-device input scale factors in a singleton. Keyboard and pad scales come back
 * multiplied by the current frame's deltaTime; mouse scale does not.
 */
using UnityEngine;

public class InputScaler : Singleton<InputScaler>, IOverrideable
{
    private const float DefaultMouseScale = 0.05f;
    private const float DefaultPadScale = 8.5f;
    private const float DefaultKeyboardScale = 7.0f;
    
    private float _mouseScale = DefaultMouseScale;
    private float _padScale = DefaultPadScale;
    private float _keyboardScale = DefaultKeyboardScale;
    
    public float MouseScale { get { return _mouseScale; } set { _mouseScale = value; } }
    /// <summary>
    /// The setter stores the per-second base: 7.0 read during a 0.02 s frame returns 0.14.
    /// </summary>
    public float KeyboardScale { get { return _keyboardScale * Time.deltaTime; } set { _keyboardScale = value; } }
    public float PadScale { get { return _padScale * Time.deltaTime; } set { _padScale = value; } }
    
    public string OverrideName
    {
        get { return "InputScaler"; }
    }

    public uint OverrideVersion
    {
        get { return 0; }
    }

    private void Awake()
    {   
    }
}
