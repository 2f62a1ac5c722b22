/*
 * Adapts an XInput gamepad to the BaseInputDevice contract by polling one controller slot and
 * turning the result into per-input scalar states. UpdateCommonState reads the whole pad once into
 * _state. CheckIfAttached and UpdateState then work only from that cached snapshot, so they
 * reflect the newest poll only when it has run first. UpdateState routes each input to a helper
 * that reduces a button, a pair of D-pad buttons, an axis or one half of an axis to a value.
 * UpdateNextState then derives held, down and up from that value.
 */
using UnityEngine;
using XInputDotNetPure;

public class XInputDevice : BaseInputDevice {
    private readonly PlayerIndex _player;
    /// <summary>
    /// Latest snapshot from UpdateCommonState, shared by every read in the same update.
    /// </summary>
    private GamePadState _state;

    public XInputDevice(DeviceId id)
    {
        // The device id's number is cast straight to the XInput slot, so ids must fall within
        // PlayerIndex's values.
        _player = (PlayerIndex)id.Id;
        // Starts unattached and unusable; CheckIfAttached sets both from the polled connection
        // flag.
        IsAttached = false;
        IsUsable = false;

        // Registers the thirty inputs this device reports; each one has a matching case in
        // UpdateState.
        Add(InputType.PadA);
        Add(InputType.PadB);
        Add(InputType.PadX);
        Add(InputType.PadY);
        Add(InputType.PadBack);
        Add(InputType.PadStart);
        Add(InputType.PadLeftBumper);
        Add(InputType.PadRightBumper);
        Add(InputType.PadLeftStick);
        Add(InputType.PadRightStick);
        Add(InputType.PadDPadDown);
        Add(InputType.PadDPadUp);
        Add(InputType.PadDPadLeft);
        Add(InputType.PadDPadRight);
        Add(InputType.PadDPadY);
        Add(InputType.PadDPadX);
        Add(InputType.PadLeftTrigger);
        Add(InputType.PadRightTrigger);
        Add(InputType.PadLeftStickX);
        Add(InputType.PadLeftStickY);
        Add(InputType.PadRightStickX);
        Add(InputType.PadRightStickY);
        Add(InputType.PadLeftStickRight);
        Add(InputType.PadLeftStickLeft);
        Add(InputType.PadLeftStickUp);
        Add(InputType.PadLeftStickDown);
        Add(InputType.PadRightStickRight);
        Add(InputType.PadRightStickLeft);
        Add(InputType.PadRightStickUp);
        Add(InputType.PadRightStickDown);
    }

    public override InputSource SourceType
    {
        get
        {
            return InputSource.Pad;
        }
    }

    /// <summary>
    /// Both flags follow the connection bit of the current snapshot, so an unplugged pad is seen
    /// only after the next UpdateCommonState.
    /// </summary>
    protected override void CheckIfAttached()
    {
        IsUsable = _state.IsConnected;
        IsAttached = _state.IsConnected;
    }

    /// <summary>
    /// Buttons give 0 or 1, sticks and triggers give dead-zoned values, and the directional stick
    /// inputs give one half of a stick axis as a 0-to-1 magnitude.
    /// </summary>
    protected override void UpdateState(InputType input, ScalarInputState nextState)
    {
        switch (input)
        {
            case InputType.PadA:
                UpdateButton(_state.Buttons.A, nextState);
                break;
            case InputType.PadB:
                UpdateButton(_state.Buttons.B, nextState);
                break;
            case InputType.PadX:
                UpdateButton(_state.Buttons.X, nextState);
                break;
            case InputType.PadY:
                UpdateButton(_state.Buttons.Y, nextState);
                break;
            case InputType.PadBack:
                UpdateButton(_state.Buttons.Back, nextState);
                break;
            case InputType.PadStart:
                UpdateButton(_state.Buttons.Start, nextState);
                break;
            case InputType.PadLeftBumper:
                UpdateButton(_state.Buttons.LeftShoulder, nextState);
                break;
            case InputType.PadRightBumper:
                UpdateButton(_state.Buttons.RightShoulder, nextState);
                break;
            case InputType.PadLeftStick:
                UpdateButton(_state.Buttons.LeftStick, nextState);
                break;
            case InputType.PadRightStick:
                UpdateButton(_state.Buttons.RightStick, nextState);
                break;
            case InputType.PadDPadDown:
                UpdateButton(_state.DPad.Down, nextState);
                break;
            case InputType.PadDPadUp:
                UpdateButton(_state.DPad.Up, nextState);
                break;
            case InputType.PadDPadLeft:
                UpdateButton(_state.DPad.Left, nextState);
                break;
            case InputType.PadDPadRight:
                UpdateButton(_state.DPad.Right, nextState);
                break;
            case InputType.PadDPadY:
                // Down is the negative side and Up the positive, matching Left and Right in the X
                // case below.
                UpdateButtonAxis(_state.DPad.Down, _state.DPad.Up, nextState);
                break;
            case InputType.PadDPadX:
                UpdateButtonAxis(_state.DPad.Left, _state.DPad.Right, nextState);
                break;
            case InputType.PadLeftTrigger:
                UpdateAxis(_state.Triggers.Left, nextState);
                break;
            case InputType.PadRightTrigger:
                UpdateAxis(_state.Triggers.Right, nextState);
                break;
            case InputType.PadLeftStickX:
                UpdateAxis(_state.ThumbSticks.Left.X, nextState);
                break;
            case InputType.PadLeftStickY:
                UpdateAxis(_state.ThumbSticks.Left.Y, nextState);
                break;
            case InputType.PadRightStickX:
                UpdateAxis(_state.ThumbSticks.Right.X, nextState);
                break;
            case InputType.PadRightStickY:
                UpdateAxis(_state.ThumbSticks.Right.Y, nextState);
                break;
            case InputType.PadLeftStickRight:
                // true selects the positive half (right or up), false the negative half (left or
                // down).
                UpdateAxisButton(_state.ThumbSticks.Left.X, true, nextState);
                break;
            case InputType.PadLeftStickLeft:
                UpdateAxisButton(_state.ThumbSticks.Left.X, false, nextState);
                break;
            case InputType.PadLeftStickUp:
                UpdateAxisButton(_state.ThumbSticks.Left.Y, true, nextState);
                break;
            case InputType.PadLeftStickDown:
                UpdateAxisButton(_state.ThumbSticks.Left.Y, false, nextState);
                break;
            case InputType.PadRightStickRight:
                UpdateAxisButton(_state.ThumbSticks.Right.X, true, nextState);
                break;
            case InputType.PadRightStickLeft:
                UpdateAxisButton(_state.ThumbSticks.Right.X, false, nextState);
                break;
            case InputType.PadRightStickUp:
                UpdateAxisButton(_state.ThumbSticks.Right.Y, true, nextState);
                break;
            case InputType.PadRightStickDown:
                UpdateAxisButton(_state.ThumbSticks.Right.Y, false, nextState);
                break;
        }
    }

    protected override void UpdateCommonState()
    {
        // Polls the pad once per update; every input read after this uses the same snapshot.
        _state = GamePad.GetState(_player);
    }

    private void UpdateButton(ButtonState state, ScalarInputState nextState)
    {
        // Raw and processed values are the same 1 or 0, so buttons skip the dead zone.
        var value = state == ButtonState.Pressed ? 1.0f : 0.0f;

        UpdateNextState(nextState, value, value);
    }

    /// <summary>
    /// When both buttons are pressed the negative one wins, so Down and Up together give -1. The
    /// resulting -1, 0 or 1 then goes through UpdateAxis like a stick value.
    /// </summary>
    private void UpdateButtonAxis(ButtonState negative, ButtonState positive, ScalarInputState nextState)
    {
        var value = 0.0f;
        if (negative == ButtonState.Pressed)
        {
            value = -1.0f;
        }
        else if (positive == ButtonState.Pressed)
        {
            value = 1.0f;
        }

        UpdateAxis(value, nextState);
    }

    private void UpdateAxis(float rawValue, ScalarInputState nextState)
    {
        // The raw value is passed on unprocessed for the state's raw field, while the dead-zoned
        // value drives held detection.
        var value = ProcessRawValue(rawValue);

        UpdateNextState(nextState, value, rawValue);
    }

    private void UpdateAxisButton(float rawValue, bool positive, ScalarInputState nextState)
    {
        var value = ProcessRawValue(rawValue);

        var min = 0.0f;
        var max = 1.0f;
        if (!positive)
        {
            min = -1.0f;
            max = 0.0f;
        }
        // Example: a processed -0.6 with positive true clamps to 0. With positive false it clamps
        // to -0.6 and Abs gives 0.6. Both halves therefore report a 0-to-1 magnitude, while
        // rawValue keeps the sign.
        value = Mathf.Abs(Mathf.Clamp(value, min, max));

        UpdateNextState(nextState, value, rawValue);
    }

    private void UpdateNextState(ScalarInputState nextState, float value, float rawValue)
    {
        // nextState still holds the previous update's IsHeld here, which is what makes down and up
        // last for a single update.
        var wasHeld = nextState.IsHeld;
        // Example: if the input was not held before, a value of 0.8 gives held and down; the next
        // update at 0.8 gives held only.
        var isHeld = !Mathf.Approximately(value, 0.0f);
        var isDown = isHeld && !wasHeld;
        var isUp = !isHeld && wasHeld;
        // Arguments go held, up, down, in that order.
        nextState.Update(isHeld, isUp, isDown, value, rawValue);
    }

    private float ProcessRawValue(float rawValue)
    {
        var value = rawValue;
        // The value is clamped to -1..1 first, then handed to ApplyDeadZone with a lower bound of
        // 0.3 and an upper bound of 1.
        value = Mathf.Clamp(value, -1.0f, 1.0f);
        value = MathExt.ApplyDeadZone(value, 0.3f, 1.0f);
        return value;
    }
}
