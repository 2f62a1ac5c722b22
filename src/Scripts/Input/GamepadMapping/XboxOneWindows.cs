/// <summary>
/// Narrows matching to Windows 7 and 8 with one exact name, and empties the exclusion list and the
/// last-resort pattern so neither applies.
/// </summary>
public class XboxOneWindows : Xbox360Windows {
    public XboxOneWindows()
    {
        Name = "XBox One Controller";
        Meta = "XBox One Controller on Windows 7/8";

        ExcludePlatforms = new string[0];
        SupportedPlatforms = new[] {"Windows 7", "Windows 8"};
        JoystickNames = new[] {"Controller (XBOX One For Windows)"};
        LastResortRegex = null;
    }
}
