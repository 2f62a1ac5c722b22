/// <summary>
/// Reuses the parent's XInput-mode layout unchanged, replacing only the labels and the exact
/// joystick name.
/// </summary>
public class LogitechF510XWindows : LogitechF310XWindows {
    public LogitechF510XWindows()
    {
        Name = "Logitech F510 Controller";
        Meta = "Logitech F510 Controller on Windows (XInput Mode)";

        SupportedPlatforms = new[] {"Windows"};
        JoystickNames = new[] {"Controller (Rumble Gamepad F510)"};
    }
}
