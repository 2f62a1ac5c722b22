/*
 * Reads keys into per-input states, and for the KeyboardMouse source also mouse buttons, motion
 * and wheel. The constructor derives a KeyCode from each input's name and registers only the
 * inputs that get one, plus the six mouse axes. Each frame UpdateCommonState measures the mouse
 * movement once. UpdateState then reads keys from Input directly and mouse axes from that shared
 * delta.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The keyboard (and, for the first keyboard player, the mouse), read through Unity's Input.
/// </summary>
public class KeyboardMouseInputDevice : BaseInputDevice
{
    private readonly InputSource _source;
    private readonly Dictionary<InputType, KeyCode> _keys = new Dictionary<InputType, KeyCode>();
    private Vector3 _lastMousePosition;
    private Vector3 _mouseDelta;

    public KeyboardMouseInputDevice(DeviceId id, InputSource source)
    {
        _source = source;
        // A keyboard counts as always attached and usable; CheckIfAttached leaves these values as
        // set here.
        IsAttached = true;
        IsUsable = true;

        foreach (InputType input in Enum.GetValues(typeof(InputType)))
        {
            KeyCode key;
            if (TryGetKey(input, out key))
            {
                _keys[input] = key;
                Add(input);
            }
        }

        if (source == InputSource.KeyboardMouse)
        {
            Add(InputType.MouseXLeft);
            Add(InputType.MouseXRight);
            Add(InputType.MouseYUp);
            Add(InputType.MouseYDown);
            Add(InputType.MouseWheelUp);
            Add(InputType.MouseWheelDown);
        }
        // Seeding the last position keeps the first frame's delta from being measured from the
        // origin.
        _lastMousePosition = Input.mousePosition;
    }

    public override InputSource SourceType
    {
        get { return _source; }
    }

    private bool TryGetKey(InputType input, out KeyCode key)
    {
        var name = input.ToString();
        key = KeyCode.None;
        if (input == InputType.KeyEnter)
        {
            key = KeyCode.Return;
            return true;
        }
        if (name.StartsWith("Mouse"))
        {
            // Mouse buttons map to Mouse0 onward by their position in this array, so MouseRight is
            // Mouse1; mouse axis inputs are not in the array and return false.
            var buttons = new[] { InputType.MouseLeft, InputType.MouseRight, InputType.MouseMiddle, InputType.MouseFourth, InputType.MouseFifth, InputType.MouseSixth, InputType.MouseSeventh };
            var index = Array.IndexOf(buttons, input);
            key = KeyCode.Mouse0 + index;
            return index >= 0 && _source == InputSource.KeyboardMouse;
        }
        if (!name.StartsWith("Key"))
        {
            return false;
        }
        name = name.Substring(3);
        if (name.Length == 1 && char.IsDigit(name[0]))
        {
            // KeyA becomes A, while a lone digit such as Key5 becomes Alpha5, the top-row key;
            // names with no matching KeyCode fail to parse and are not registered.
            name = "Alpha" + name;
        }
        return Enum.TryParse(name, out key);
    }

    protected override void UpdateCommonState()
    {
        var mouse = Input.mousePosition;
        _mouseDelta = mouse - _lastMousePosition;
        _lastMousePosition = mouse;
    }

    protected override void CheckIfAttached()
    {
    }

    protected override void UpdateState(InputType input, ScalarInputState nextState)
    {
        KeyCode key;
        if (_keys.TryGetValue(input, out key))
        {
            var held = Input.GetKey(key);
            nextState.Update(held, Input.GetKeyUp(key), Input.GetKeyDown(key), held ? 1 : 0, held ? 1 : 0);
            return;
        }

        float value;
        switch (input)
        {
            case InputType.MouseXLeft:
                value = -_mouseDelta.x;
                break;
            case InputType.MouseXRight:
                value = _mouseDelta.x;
                break;
            case InputType.MouseYUp:
                value = _mouseDelta.y;
                break;
            case InputType.MouseYDown:
                value = -_mouseDelta.y;
                break;
            case InputType.MouseWheelUp:
                value = Input.mouseScrollDelta.y;
                break;
            case InputType.MouseWheelDown:
                value = -Input.mouseScrollDelta.y;
                break;
            default:
                return;
        }
        // Each direction input reads only its positive half while raw keeps the sign: moving left
        // 3 pixels gives MouseXLeft 3 and MouseXRight 0, with raw -3.
        UpdateFromValue(nextState, Mathf.Max(0, value), value);
    }
}
