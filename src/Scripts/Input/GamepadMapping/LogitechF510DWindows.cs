/// <summary>
/// Reuses the parent's DirectInput button and axis layout, changing only the labels and the exact
/// joystick name.
/// </summary>
public class LogitechF510DWindows : LogitechF310DWindows {
    public LogitechF510DWindows()
    {
        Name = "Logitech F510 Controller";
        Meta = "Logitech F510 Controller on Windows (DirectInput Mode)";

        SupportedPlatforms = new[] {"Windows"};
        JoystickNames = new[] {"Logitech RumblePad 2 USB"};
    }
}
