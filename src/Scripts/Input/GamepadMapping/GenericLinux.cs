/// <summary>
/// Maps an unspecified Linux controller: face buttons, bumpers, stick clicks, Back and Start go to
/// joystick buttons, and the triggers to analog axes 2 and 5. Both sticks become axis pairs with
/// inverted Y. No D-pad inputs are mapped, so they are absent from Supported.
/// </summary>
public class GenericLinux : BaseGamepadMapping {
    public GenericLinux()
    {
        Name = "Generic Controller";
        Meta = "Generic Controller on Linux";

        SupportedPlatforms = new[] {"Linux"};
        // ".*" matches every joystick name, so MatchesName is true for any controller.
        JoystickRegex = new[] {".*"};

        Add(InputType.PadA, new ButtonSource(0));
        Add(InputType.PadB, new ButtonSource(1));
        Add(InputType.PadX, new ButtonSource(2));
        Add(InputType.PadY, new ButtonSource(3));
        Add(InputType.PadLeftBumper, new ButtonSource(4));
        Add(InputType.PadRightBumper, new ButtonSource(5));
        Add(InputType.PadLeftStick, new ButtonSource(9));
        Add(InputType.PadRightStick, new ButtonSource(10));
        Add(InputType.PadBack, new ButtonSource(6));
        Add(InputType.PadStart, new ButtonSource(7));

        Add(InputType.PadLeftTrigger, new AxisSource(2));
        Add(InputType.PadRightTrigger, new AxisSource(5));

        AddAxis(InputType.PadLeftStickX, InputType.PadLeftStickLeft, InputType.PadLeftStickRight, new AxisSource(0));
        AddAxis(InputType.PadLeftStickY, InputType.PadLeftStickDown, InputType.PadLeftStickUp, new AxisSource(1), true);
        AddAxis(InputType.PadRightStickX, InputType.PadRightStickLeft, InputType.PadRightStickRight, new AxisSource(3));
        AddAxis(InputType.PadRightStickY, InputType.PadRightStickDown, InputType.PadRightStickUp, new AxisSource(4),
            true);
    }
}
