/// <summary>
/// Reuses the parent's XInput-mode layout except for the two triggers.
/// </summary>
public class LogitechF710XWindows : LogitechF310XWindows {
    public LogitechF710XWindows()
    {
        Name = "Logitech F710 Controller";
        Meta = "Logitech F710 Controller on Windows (XInput Mode)";

        SupportedPlatforms = new[] {"Windows"};
        JoystickNames = new[] {"Controller (Wireless Gamepad F710)"};

        // These replace the parent's shared axis-2 trigger entries with separate axes 8 and 9
        // using the default ranges.
        Add(InputType.PadLeftTrigger, new AxisSource(8));
        Add(InputType.PadRightTrigger, new AxisSource(9));
    }
}
