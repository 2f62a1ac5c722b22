/// <summary>
/// Reuses the parent's DirectInput layout unchanged, replacing only the labels and the exact
/// joystick name.
/// </summary>
public class LogitechF710DWindows : LogitechF310DWindows {
    public LogitechF710DWindows()
    {
        Name = "Logitech F710 Controller";
        Meta = "Logitech F710 Controller on Windows (DirectInput Mode)";

        SupportedPlatforms = new[] {"Windows"};
        JoystickNames = new[] {"Logitech Cordless RumblePad 2"};
    }
}
