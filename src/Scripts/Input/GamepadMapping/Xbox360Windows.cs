/// <summary>
/// Describes the Xbox 360 pad on Windows with Windows 10 excluded: its joystick names, a catch-all
/// fallback name pattern, and which Unity button and axis numbers feed each input.
/// </summary>
public class Xbox360Windows : BaseGamepadMapping {
    public Xbox360Windows()
    {
        Name = "XBox 360 Controller";
        Meta = "XBox 360 Controller on Windows";

        SupportedPlatforms = new[] {"Windows"};
        ExcludePlatforms = new[] {"Windows 10"};
        JoystickNames = new[] {"Controller (XBOX 360 For Windows)", "Controller (Xbox 360 Wireless Receiver for Windows)"};
        // The fallback for any pad on Windows: XInput pads share this layout.
        LastResortRegex = ".*";

        // Buttons 0 to 9 follow Unity's joystick button numbering.
        Add(InputType.PadA, new ButtonSource(0));
        Add(InputType.PadB, new ButtonSource(1));
        Add(InputType.PadX, new ButtonSource(2));
        Add(InputType.PadY, new ButtonSource(3));
        Add(InputType.PadLeftBumper, new ButtonSource(4));
        Add(InputType.PadRightBumper, new ButtonSource(5));
        Add(InputType.PadBack, new ButtonSource(6));
        Add(InputType.PadStart, new ButtonSource(7));
        Add(InputType.PadLeftStick, new ButtonSource(8));
        Add(InputType.PadRightStick, new ButtonSource(9));

        // Both triggers share axis 2
        Add(InputType.PadLeftTrigger, new AxisSource(2), false, MappedRange.ZeroToOne, MappedRange.ZeroToOne);
        // The source ranges split the shared axis, because clamping drops the other half: the left
        // trigger reads the positive half and the right trigger the negative half. Raw -0.5 gives
        // right 0.5 and left 0; raw 0.5 gives left 0.5 and right 0.
        Add(InputType.PadRightTrigger, new AxisSource(2), false, MappedRange.ZeroToMinusOne, MappedRange.ZeroToOne);

        AddAxis(InputType.PadLeftStickX, InputType.PadLeftStickLeft, InputType.PadLeftStickRight, new AxisSource(0));
        AddAxis(InputType.PadLeftStickY, InputType.PadLeftStickDown, InputType.PadLeftStickUp, new AxisSource(1), true);
        AddAxis(InputType.PadRightStickX, InputType.PadRightStickLeft, InputType.PadRightStickRight, new AxisSource(3));
        AddAxis(InputType.PadRightStickY, InputType.PadRightStickDown, InputType.PadRightStickUp, new AxisSource(4), true);
        AddAxis(InputType.PadDPadX, InputType.PadDPadLeft, InputType.PadDPadRight, new AxisSource(5));
        AddAxis(InputType.PadDPadY, InputType.PadDPadDown, InputType.PadDPadUp, new AxisSource(6));
    }
}
