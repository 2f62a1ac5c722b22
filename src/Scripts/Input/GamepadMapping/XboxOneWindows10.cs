/// <summary>
/// Accepts any platform containing Windows except 7 and 8, and remaps the D-pad to axes 6 and 7.
/// Exclusion is checked first, so "WINDOWS 7 …" is rejected even though it contains WINDOWS.
/// </summary>
public class XboxOneWindows10 : XboxOneWindows {
    public XboxOneWindows10()
    {
        Name = "XBox One Controller";
        Meta = "XBox One Controller on Windows 10";

        ExcludePlatforms = new[] {"Windows 7", "Windows 8"};
        SupportedPlatforms = new[] {"Windows"};
        JoystickNames = new[] {"Controller (XBOX One For Windows)"};
        LastResortRegex = null;

        // Xbox controller seems to use POVY/POVX for the dpad
        AddAxis(InputType.PadDPadX, InputType.PadDPadLeft, InputType.PadDPadRight, new AxisSource(6));
        // The Y axis is added without invert, unlike the D-pad Y axes in the other mappings.
        AddAxis(InputType.PadDPadY, InputType.PadDPadDown, InputType.PadDPadUp, new AxisSource(7));
    }
}
