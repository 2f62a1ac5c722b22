// Stand-in for the XInputDotNetPure gamepad library: the pads' state is fed by the host, not read from a device.
namespace XInputDotNetPure
{
    public enum PlayerIndex { One, Two, Three, Four }

    public enum ButtonState { Pressed, Released }

    public struct GamePadButtons
    {
        public ButtonState A, B, X, Y, Back, Start, LeftShoulder, RightShoulder, LeftStick, RightStick;
    }

    public struct GamePadDPad
    {
        public ButtonState Up, Down, Left, Right;
    }

    public struct GamePadTriggers
    {
        public float Left, Right;
    }

    public struct GamePadThumbSticks
    {
        public struct StickValue
        {
            public float X, Y;
        }

        public StickValue Left, Right;
    }

    public struct GamePadState
    {
        public bool IsConnected;
        public GamePadButtons Buttons;
        public GamePadDPad DPad;
        public GamePadTriggers Triggers;
        public GamePadThumbSticks ThumbSticks;

        /// A pad with nothing pressed; connected or not.
        public static GamePadState Idle(bool connected)
        {
            const ButtonState r = ButtonState.Released;
            return new GamePadState
            {
                IsConnected = connected,
                Buttons = new GamePadButtons { A = r, B = r, X = r, Y = r, Back = r, Start = r, LeftShoulder = r, RightShoulder = r, LeftStick = r, RightStick = r },
                DPad = new GamePadDPad { Up = r, Down = r, Left = r, Right = r },
            };
        }
    }

    public static class GamePad
    {
        /// <summary>
        /// All four pads start disconnected and idle and change only through SetState, while the
        /// real library polls XInput on each call.
        /// </summary>
        static readonly GamePadState[] _states =
        {
            GamePadState.Idle(false), GamePadState.Idle(false), GamePadState.Idle(false), GamePadState.Idle(false),
        };

        public static GamePadState GetState(PlayerIndex index) => _states[(int)index];

        /// Host: the state the pad reports from now on.
        public static void SetState(PlayerIndex index, GamePadState state) => _states[(int)index] = state;
    }
}
