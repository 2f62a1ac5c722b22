/*
 * Reads one joystick slot through Unity's Input and turns its buttons and axes into per-input
 * states. Each frame the base class first calls UpdateCommonState, which picks a new Mapping only
 * when the name at this slot changes. It then calls CheckIfAttached, which reads that name and
 * Mapping, and finally UpdateState for every registered input. Buttons give 0 or 1. Axes are
 * inverted if the mapping asks, mapped between ranges, then passed through the mapping's dead
 * zones.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// A joystick read through Unity's Input, with the mapping that supports this platform and the joystick's name.
/// </summary>
public class GamepadInputDevice : BaseInputDevice
{
    private static readonly BaseGamepadMapping[] Mappings =
    {
        new XboxOneWindows10(), new XboxOneWindows(), new Xbox360Windows(),
        new LogitechF310XWindows(), new LogitechF310DWindows(), new LogitechF510XWindows(), new LogitechF510DWindows(),
        new LogitechF710XWindows(), new LogitechF710DWindows(),
        new LogitechF710Linux(), new XboxOneLinux(), new Xbox360Linux(), new GenericLinux(),
    };

    private readonly int _index;
    private string _joystickName;

    public GamepadInputDevice(DeviceId id)
    {
        _index = id.Id;
        // Registers every input that any mapping supports, so the same states exist whatever
        // mapping is chosen later; inputs the current mapping lacks read 0.
        foreach (var input in Mappings.SelectMany(m => m.Supported).Distinct())
        {
            Add(input);
        }
    }

    public BaseGamepadMapping Mapping { get; private set; }

    public override InputSource SourceType
    {
        get { return InputSource.Pad; }
    }

    protected override void UpdateCommonState()
    {
        var names = Input.GetJoystickNames();
        var name = _index < names.Length ? names[_index] : string.Empty;
        if (name == _joystickName)
        {
            return;
        }

        _joystickName = name;
        var platform = SystemInfo.operatingSystem.ToUpper();
        // Exact names are tried across all supported mappings before any last-resort regex, so a
        // pad that one mapping names is never taken by another mapping's catch-all.
        var supported = Mappings.Where(m => m.IsSupported(platform)).ToArray();
        Mapping = string.IsNullOrEmpty(name)
            ? null
            : supported.FirstOrDefault(m => m.MatchesName(name)) ?? supported.FirstOrDefault(m => m.MatchesLastResortRegex(name));
    }

    protected override void CheckIfAttached()
    {
        IsAttached = !string.IsNullOrEmpty(_joystickName);
        IsUsable = IsAttached && Mapping != null;
    }

    protected override void UpdateState(InputType input, ScalarInputState nextState)
    {
        var mapping = Mapping != null ? Mapping.Get(input) : null;
        if (mapping == null)
        {
            UpdateFromValue(nextState, 0, 0);
            return;
        }

        // Slot index 0 is read as joystick 1.
        var joystick = _index + 1;
        var button = mapping.Source as BaseGamepadMapping.ButtonSource;
        if (button != null)
        {
            var held = button.IsHeld(joystick);
            nextState.Update(held, button.IsUp(joystick), button.IsDown(joystick), held ? 1 : 0, held ? 1 : 0);
            return;
        }

        var raw = ((BaseGamepadMapping.AxisSource) mapping.Source).GetRawValue(joystick);
        var value = mapping.SourceRange.MapTo(mapping.TargetRange, mapping.Invert ? -raw : raw);
        value = MathExt.ApplyDeadZone(value, Mapping.LowerDeadZone, Mapping.UpperDeadZone);
        UpdateFromValue(nextState, value, raw);
    }
}
