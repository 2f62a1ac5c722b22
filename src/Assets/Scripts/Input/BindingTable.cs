using System.Collections.Generic;

/// <summary>
/// What each player action is bound to, for one class of device.
/// </summary>
public class BindingTable
{
    /// <summary>
    /// The inputs bound to one action; an action may have several.
    /// </summary>
    public class Binding
    {
        public List<InputType> Bound;

        public Binding(params InputType[] bound)
        {
            Bound = new List<InputType>(bound);
        }
    }

    /// <summary>
    /// Each axis is a pair of bindings, read as its negative and positive halves.
    /// </summary>
    public Binding MoveUp, MoveDown, MoveLeft, MoveRight;
    public Binding AimUp, AimDown, AimLeft, AimRight;
    public Binding Interact, Fire, AltFire, Reload, QuickEquip, NextWeapon, PrevWeapon;
    public Binding Submit, Cancel;

    public float MoveSensitivity { get; set; }

    public float AimSensitivity { get; set; }

    /// <summary>
    /// Private, so tables come only from the factories below. A sensitivity of 1 leaves aim
    /// unscaled.
    /// </summary>
    private BindingTable()
    {
        MoveSensitivity = 1;
        AimSensitivity = 1;
    }

    /// <summary>Left hand on the keys, right hand on the mouse.</summary>
    public static BindingTable Keyboard1()
    {
        // Mouse axes are split into one binding per direction, matching the key pairs.
        return new BindingTable
        {
            MoveUp = new Binding(InputType.KeyW),
            MoveDown = new Binding(InputType.KeyS),
            MoveLeft = new Binding(InputType.KeyA),
            MoveRight = new Binding(InputType.KeyD),
            AimUp = new Binding(InputType.MouseYUp),
            AimDown = new Binding(InputType.MouseYDown),
            AimLeft = new Binding(InputType.MouseXLeft),
            AimRight = new Binding(InputType.MouseXRight),
            Interact = new Binding(InputType.KeyE),
            Fire = new Binding(InputType.MouseLeft),
            AltFire = new Binding(InputType.MouseRight),
            Reload = new Binding(InputType.KeyR),
            QuickEquip = new Binding(InputType.KeyQ),
            NextWeapon = new Binding(InputType.MouseWheelUp),
            PrevWeapon = new Binding(InputType.MouseWheelDown),
            Submit = new Binding(InputType.KeySpace),
            Cancel = new Binding(InputType.KeyTab),
        };
    }

    /// <summary>The arrows and the keypad.</summary>
    public static BindingTable Keyboard2()
    {
        // Aim sits on keypad 8, 5, 4 and 6, in the same layout as the arrow keys.
        return new BindingTable
        {
            MoveUp = new Binding(InputType.KeyUpArrow),
            MoveDown = new Binding(InputType.KeyDownArrow),
            MoveLeft = new Binding(InputType.KeyLeftArrow),
            MoveRight = new Binding(InputType.KeyRightArrow),
            AimUp = new Binding(InputType.KeyKeypad8),
            AimDown = new Binding(InputType.KeyKeypad5),
            AimLeft = new Binding(InputType.KeyKeypad4),
            AimRight = new Binding(InputType.KeyKeypad6),
            Interact = new Binding(InputType.KeyKeypad0),
            Fire = new Binding(InputType.KeyRightControl),
            AltFire = new Binding(InputType.KeyRightShift),
            Reload = new Binding(InputType.KeyKeypadPeriod),
            QuickEquip = new Binding(InputType.KeyKeypad1),
            NextWeapon = new Binding(InputType.KeyKeypad9),
            PrevWeapon = new Binding(InputType.KeyKeypad7),
            Submit = new Binding(InputType.KeyEnter),
            Cancel = new Binding(InputType.KeyBackspace),
        };
    }

    public static BindingTable Gamepad()
    {
        // PadA also drives MoveUp, so pressing it can cross the jump threshold. PadA is shared
        // with Submit, and PadB serves both QuickEquip and Cancel.
        return new BindingTable
        {
            MoveUp = new Binding(InputType.PadLeftStickUp, InputType.PadA),
            MoveDown = new Binding(InputType.PadLeftStickDown),
            MoveLeft = new Binding(InputType.PadLeftStickLeft),
            MoveRight = new Binding(InputType.PadLeftStickRight),
            AimUp = new Binding(InputType.PadRightStickUp),
            AimDown = new Binding(InputType.PadRightStickDown),
            AimLeft = new Binding(InputType.PadRightStickLeft),
            AimRight = new Binding(InputType.PadRightStickRight),
            Interact = new Binding(InputType.PadY),
            Fire = new Binding(InputType.PadRightTrigger),
            AltFire = new Binding(InputType.PadLeftTrigger),
            Reload = new Binding(InputType.PadX),
            QuickEquip = new Binding(InputType.PadB),
            NextWeapon = new Binding(InputType.PadRightBumper),
            PrevWeapon = new Binding(InputType.PadLeftBumper),
            Submit = new Binding(InputType.PadA),
            Cancel = new Binding(InputType.PadB),
        };
    }
}
