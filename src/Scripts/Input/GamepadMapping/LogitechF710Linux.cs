/// <summary>
/// Linux layout, matched by exact device name only.
/// </summary>
public class LogitechF710Linux : BaseGamepadMapping {
    public LogitechF710Linux()
    {
        Name = "Logitech F710 Controller";
        Meta = "Logitech F710 Controller on Linux";

        SupportedPlatforms = new[] {"Linux"};
        JoystickNames = new[] {"Logitech Gamepad F710"};
        /*
        ” button_start: joystick button 7.
” button_back: joystick button 6.
” button_a: joystick button 0.
” button_b: joystick button 1.
” button_x: joystick button 2.
” button_y: joystick button 3.
“ button_lb: joystick button 4.
“ button_rb: joystick button 5.
“ button_r3: joystick button 10.
“ button_l3: joystick button 9.
“ JOY_X_AXIS: joystick analog 0.
“ JOY_Y_AXIS: joystick analog 1.
“ JOY_RX_AXIS: joystick analog 3.
“ JOY_RY_AXIS: joystick analog 4.
“ JOY_DPAD_X: joystick analog 6.
“ JOY_DPAD_Y: joystick analog 7.
“ left_trigger: joystick analog 2.
“ right_trigger: joystick analog 5.
        */
        Add(InputType.PadA, new ButtonSource(0));
        Add(InputType.PadB, new ButtonSource(1));
        Add(InputType.PadX, new ButtonSource(2));
        Add(InputType.PadY, new ButtonSource(3));
        Add(InputType.PadLeftBumper, new ButtonSource(4));
        Add(InputType.PadRightBumper, new ButtonSource(5));
        // Per the listing above, the stick clicks are buttons 9 and 10, and button 8 is not
        // mapped.
        Add(InputType.PadLeftStick, new ButtonSource(9));
        Add(InputType.PadRightStick, new ButtonSource(10));
        Add(InputType.PadBack, new ButtonSource(6));
        Add(InputType.PadStart, new ButtonSource(7));

        // Unlike the XInput layout on Windows, each trigger has its own axis, so the full default
        // range is used.
        Add(InputType.PadLeftTrigger, new AxisSource(2));
        Add(InputType.PadRightTrigger, new AxisSource(5));

        AddAxis(InputType.PadLeftStickX, InputType.PadLeftStickLeft, InputType.PadLeftStickRight, new AxisSource(0));
        AddAxis(InputType.PadLeftStickY, InputType.PadLeftStickDown, InputType.PadLeftStickUp, new AxisSource(1), true);

        AddAxis(InputType.PadRightStickX, InputType.PadRightStickLeft, InputType.PadRightStickRight, new AxisSource(3));
        AddAxis(InputType.PadRightStickY, InputType.PadRightStickDown, InputType.PadRightStickUp, new AxisSource(4),
            true);

        // The D-pad is on analog axes 6 and 7, after both triggers.
        AddAxis(InputType.PadDPadX, InputType.PadDPadLeft, InputType.PadDPadRight, new AxisSource(6));
        AddAxis(InputType.PadDPadY, InputType.PadDPadDown, InputType.PadDPadUp, new AxisSource(7), true);
    }
}
