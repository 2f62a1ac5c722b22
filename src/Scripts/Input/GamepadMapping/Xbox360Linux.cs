/// <summary>
/// Extends the generic Linux layout with D-pad axes 6 and 7, with Y inverted. It replaces the
/// match-everything pattern with three name patterns.
/// </summary>
public class Xbox360Linux : GenericLinux {
    public Xbox360Linux()
    {
        Name = "XBox 360 Controller";
        Meta = "XBox 360 Controller on Linux";

        SupportedPlatforms = new[] {"Linux"};
        JoystickRegex = new[] {"Xbox 360 Wireless Receiver", "Microsoft X-Box 360 pad", "Generic X-Box pad"};

        AddAxis(InputType.PadDPadX, InputType.PadDPadLeft, InputType.PadDPadRight, new AxisSource(6));
        AddAxis(InputType.PadDPadY, InputType.PadDPadDown, InputType.PadDPadUp, new AxisSource(7), true);
    }
}
