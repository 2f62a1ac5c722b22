/// <summary>
/// XInput-mode layout. The F510 and F710 XInput classes derive from this one.
/// </summary>
public class LogitechF310XWindows : BaseGamepadMapping {
    public LogitechF310XWindows()
    {
        Name = "Logitech F310 Controller";
        Meta = "Logitech F310 Controller on Windows (XInput Mode)";

        SupportedPlatforms = new[] {"Windows"};
        JoystickNames = new[] {"Controller (Gamepad F310)"};
        /*
        ” boton A: joystick button 0.
” boton B: joystick button 1.
” boton X: joystick button 2.
” boton Y: joystick button 3.
“ right bumper: joystick button 5.
“ left bumper: joystick buttton 4.
“ back: joystick button 6.
“ start: joystick button 7.
“ left stick joystick button 8.
“ right stick joystick button 9.
“ left y eje: joystick analog 1.
“ left x eje: joystick analog 0.
“ right y eje: joystick analog 4
“ right x eje: joystick analog 3.
“ left trigger: joystick analog 2.
“ right trigger: joystick analog 2.
“ dpad y eje: joystick analog 6.
“ dpad x eje: joystick analog 5.
        */
        Add(InputType.PadA, new ButtonSource(0));
        Add(InputType.PadB, new ButtonSource(1));
        Add(InputType.PadX, new ButtonSource(2));
        Add(InputType.PadY, new ButtonSource(3));
        Add(InputType.PadLeftBumper, new ButtonSource(4));
        Add(InputType.PadRightBumper, new ButtonSource(5));
        Add(InputType.PadLeftStick, new ButtonSource(8));
        Add(InputType.PadRightStick, new ButtonSource(9));
        Add(InputType.PadBack, new ButtonSource(6));
        Add(InputType.PadStart, new ButtonSource(7));

        // NOTE: Both LT and RT always stay at the same value
        Add(InputType.PadLeftTrigger, new AxisSource(2), false, MappedRange.ZeroToOne, MappedRange.ZeroToOne);
        Add(InputType.PadRightTrigger, new AxisSource(2), false, MappedRange.ZeroToMinusOne, MappedRange.ZeroToOne);

        AddAxis(InputType.PadLeftStickX, InputType.PadLeftStickLeft, InputType.PadLeftStickRight, new AxisSource(0));
        AddAxis(InputType.PadLeftStickY, InputType.PadLeftStickDown, InputType.PadLeftStickUp, new AxisSource(1), true);

        AddAxis(InputType.PadRightStickX, InputType.PadRightStickLeft, InputType.PadRightStickRight,
            new AxisSource(3));
        AddAxis(InputType.PadRightStickY, InputType.PadRightStickDown, InputType.PadRightStickUp, new AxisSource(4),
            true);

        // The D-pad uses analog axes 5 and 6, after the right stick on 3 and 4.
        AddAxis(InputType.PadDPadX, InputType.PadDPadLeft, InputType.PadDPadRight, new AxisSource(5));
        AddAxis(InputType.PadDPadY, InputType.PadDPadDown, InputType.PadDPadUp, new AxisSource(6), true);
    }
}
