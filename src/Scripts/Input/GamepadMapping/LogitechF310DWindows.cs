/// <summary>
/// DirectInput layout. The F510 and F710 DirectInput classes derive from this one and reuse it
/// unchanged.
/// </summary>
public class LogitechF310DWindows : BaseGamepadMapping {
    public LogitechF310DWindows()
    {
        Name = "Logitech F310 Controller";
        Meta = "Logitech F310 Controller on Windows (DirectInput Mode)";

        SupportedPlatforms = new[] {"Windows"};
        JoystickNames = new[] {"Logitech Dual Action"};
        /*
        ” boton A: joystick button 1.
” boton B: joystick button 2.
” boton X: joystick button 0.
” boton Y: joystick button 3.
“ start: joystick button 9.
“ back: joystick button 8.
“ right bumper: joystick button 5.
“ left bumper: joystick button 4.
” right stick 1 y eje: joystick analog 3.
“ right stick 1 x eje: joystick analog 2.
“ right stick: joystick button 11.
“ left stick y eje: joystick analog 1.
“ left stick x eje: joystick analog 0.
“ left stick: joystick button 10.
“ dpad y eje: joystick analog 5.
“ dpad x eje: joystick analog 4.
“ left trigger: joystick button 6.
“ right trigger: joystick button 7.
        */
        Add(InputType.PadA, new ButtonSource(1));
        Add(InputType.PadB, new ButtonSource(2));
        Add(InputType.PadX, new ButtonSource(0));
        Add(InputType.PadY, new ButtonSource(3));
        Add(InputType.PadLeftBumper, new ButtonSource(4));
        Add(InputType.PadRightBumper, new ButtonSource(5));
        Add(InputType.PadLeftStick, new ButtonSource(10));
        Add(InputType.PadRightStick, new ButtonSource(11));
        Add(InputType.PadBack, new ButtonSource(8));
        Add(InputType.PadStart, new ButtonSource(9));

        // In this mode the triggers are buttons, so they only ever read 0 or 1.
        Add(InputType.PadLeftTrigger, new ButtonSource(6));
        Add(InputType.PadRightTrigger, new ButtonSource(7));

        AddAxis(InputType.PadLeftStickX, InputType.PadLeftStickLeft, InputType.PadLeftStickRight, new AxisSource(0));
        AddAxis(InputType.PadLeftStickY, InputType.PadLeftStickDown, InputType.PadLeftStickUp, new AxisSource(1), true);

        AddAxis(InputType.PadRightStickX, InputType.PadRightStickLeft, InputType.PadRightStickRight, new AxisSource(2));
        AddAxis(InputType.PadRightStickY, InputType.PadRightStickDown, InputType.PadRightStickUp, new AxisSource(3),
            true);

        // The D-pad is reported on analog axes 4 and 5 and is split like a stick. Only the Y axis
        // is inverted.
        AddAxis(InputType.PadDPadX, InputType.PadDPadLeft, InputType.PadDPadRight, new AxisSource(4));
        AddAxis(InputType.PadDPadY, InputType.PadDPadDown, InputType.PadDPadUp, new AxisSource(5), true);
    }
}
