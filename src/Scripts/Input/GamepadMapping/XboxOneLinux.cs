/// <summary>
/// Extends the generic Linux layout with D-pad axes 6 and 7, with Y inverted, and swaps the
/// match-everything pattern for one name pattern.
/// </summary>
public class XboxOneLinux : GenericLinux {
    public XboxOneLinux()
    {
        Name = "XBox One Controller";
        Meta = "XBox One Controller on Linux";

        SupportedPlatforms = new[] {"Linux"};
        JoystickRegex = new[] {"Microsoft X-Box One pad"};

        AddAxis(InputType.PadDPadX, InputType.PadDPadLeft, InputType.PadDPadRight, new AxisSource(6));
        AddAxis(InputType.PadDPadY, InputType.PadDPadDown, InputType.PadDPadUp, new AxisSource(7), true);
    }
}
