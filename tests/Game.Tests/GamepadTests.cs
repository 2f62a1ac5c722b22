/*
 * Drives pads through text commands passed to Program.Run, checking menu navigation, stick dead
 * zones, button edges, per-platform joystick mappings and play in a match. The platform is chosen
 * by writing SystemInfo.operatingSystem: when it starts with "Windows" the test reads an
 * XInputDevice, otherwise a GamepadInputDevice whose mapping is picked by the joystick's name. Pad
 * connects both an XInput pad and a joystick, and tests send each move to both, so one command
 * list serves every platform row of a Theory. Each Read polls the device once, so down and up
 * edges show only on the poll where they happened. Dispose puts the platform back and disconnects
 * pad 1 after every test.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Pads, fed by the host's commands: XInput on Windows (the default platform), the joystick mappings elsewhere.
/// </summary>
public class GamepadTests : IDisposable
{
    /// <summary>
    /// Captured when xUnit builds the class for a test, before the test changes the platform.
    /// </summary>
    private readonly string _platform = SystemInfo.operatingSystem;

    public void Dispose()
    {
        SystemInfo.operatingSystem = _platform;
        // Disconnecting pad 1 keeps a pad connected by this test from carrying into the next one.
        Run("pad 1 off");
    }

    private static void Run(params string[] lines)
    {
        // Commands run in the given order, one Program.Run call per line.
        foreach (var line in lines) Program.Run(line);
    }

    /// <summary>Pad 1 on a platform: XInput on Windows, else the first joystick, with its name.</summary>
    private static BaseInputDevice Pad(string platform, string joystickName = "Microsoft X-Box 360 pad")
    {
        // Host.Reset comes before the platform and devices are set, so they apply to a fresh host.
        Host.Reset();
        SystemInfo.operatingSystem = platform;
        // Both kinds are connected so a test can feed the XInput pad and the joystick together and
        // read whichever device the platform builds.
        Run("pad 1", "joystick 1 " + joystickName);
        var pad = platform.StartsWith("Windows") ? (BaseInputDevice)new XInputDevice(new DeviceId(0)) : new GamepadInputDevice(new DeviceId(0));
        // The first poll picks up the attached device before any input is sent.
        pad.UpdateStatus();
        return pad;
    }

    private static ScalarInputState Read(BaseInputDevice pad, InputType input)
    {
        // Each call is a new poll: reading twice after one input shows the edge on the first read
        // only, as the half-stick test checks.
        pad.UpdateStatus();
        return pad.GetState(input);
    }

    [Fact]
    public void APadPassesTheSplashNavigatesTheMenusAndItsIconsShowInTheBar()
    {
        Play.Start();
        // With the splash on, the two A presses pass the splash and the view after it, landing on
        // Play Button.
        Run("pad 1", "wait 60", "key pad 1 Buttons.A", "wait 40", "key pad 1 Buttons.A", "wait 40");
        Assert.Equal("Play Button", Play.Selected.name);

        // A stick push to -0.9 and back to 0 moves one item down and DPad.Down one more, Play to
        // Training to Audio, the same two steps the arrow keys take.
        Run("axis pad 1 ThumbSticks.Left.Y -0.9", "wait 1", "axis pad 1 ThumbSticks.Left.Y 0", "wait 1", "key pad 1 DPad.Down");
        Assert.Equal("Audio Button", Play.Selected.name);
        Run("key pad 1 Buttons.A", "wait 40");
        Assert.Equal("Audio View", Play.View.name);
        var bar = Play.Find<ButtonBar>().transform;
        // The Left and Right slots of the button bar show the B and A pad icons in the Audio view.
        Assert.Equal(new[] { "B", "A" }, new[] { "Left", "Right" }.Select(p => bar.Find(p + "/Gamepad Icon/Text").GetComponent<Text>().text));

        Run("key pad 1 Buttons.B", "wait 40");
        Assert.Equal("Main Menu View", Play.View.name);
        // Going back keeps the selection on the button that opened the view.
        Assert.Equal("Audio Button", Play.Selected.name);
    }

    [Fact]
    public void OnLinuxAPadIsFoundByItsNameReadThroughItsMappingAndRebindsItsActions()
    {
        // The platform is set before Play.Start, so the joystick connected afterwards is matched
        // against the Linux mappings.
        SystemInfo.operatingSystem = "Linux 6.1 Debian 12 64bit";
        Play.Start("Main Menu", splash: false);
        Run("joystick 1 Microsoft X-Box 360 pad", "wait 60");
        // The broker's device for id 0 is the joystick, read through the mapping its name
        // selected.
        Assert.IsType<Xbox360Linux>(((GamepadInputDevice)Play.Find<InputBroker>().Devices[new DeviceId(0)]).Mapping);

        // The DPad is axes 6 and 7 on this pad, down positive; A is button 0.
        for (var i = 0; i < 5; i++) Run("axis joystick 1 analog 7 1", "wait 1", "axis joystick 1 analog 7 0", "wait 1");
        // Five D-pad-down taps on axis 7 from Play Button reach the sixth menu item, which button
        // 0 (A) opens as the Pads view.
        Run("key joystick 1 button 0", "wait 60");
        Assert.Equal("Pads View", Play.View.name);
        for (var i = 0; i < 3; i++) Run("axis joystick 1 analog 7 1", "wait 1", "axis joystick 1 analog 7 0", "wait 1");
        // Three more taps select Move Down; button 0 starts listening, and after three frames
        // pushing axis 4 to -0.9 is taken as the binding, which this mapping reads as right stick
        // up.
        Run("key joystick 1 button 0", "wait 3", "axis joystick 1 analog 4 -0.9", "wait 1", "axis joystick 1 analog 4 0", "wait 1");
        // The new input replaces the action's bindings rather than being added to them.
        Assert.Equal(new[] { InputType.PadRightStickUp }, Play.Find<Settings>().Gamepad.Get().MoveDown.Bound);
    }

    [Theory]
    [InlineData("Windows 10  (10.0.0) 64bit")]
    [InlineData("Linux 6.1 Debian 12 64bit")]
    public void SticksReadZeroInTheDeadZoneAndScaleFromItsEdge(string platform)
    {
        // Both rows go through the same commands; only the device type built by Pad differs.
        var pad = Pad(platform);
        // Each pair is the raw axis value and the expected reading: 0.25 lies inside the dead zone
        // and reads 0, -1 keeps its sign and full size, and 0.65 reads 0.5, which agrees with a
        // linear rescale from an edge at 0.3: (0.65 - 0.3) / (1 - 0.3) = 0.5.
        foreach (var move in new[] { Tuple.Create("0.25", 0f), Tuple.Create("0.65", 0.5f), Tuple.Create("-1", -1f) })
        {
            // The same value goes to the XInput stick and to joystick axis 0, so whichever device
            // Pad built sees it.
            Run("axis pad 1 ThumbSticks.Left.X " + move.Item1, "axis joystick 1 analog 0 " + move.Item1);
            Assert.Equal(move.Item2, Read(pad, InputType.PadLeftStickX).Value, 4);
        }
    }

    [Theory]
    [InlineData("Windows 10  (10.0.0) 64bit")]
    [InlineData("Linux 6.1 Debian 12 64bit")]
    public void AStickHalfIsAButtonDownWhenItLeavesTheDeadZoneAndUpWhenItComesBack(string platform)
    {
        var pad = Pad(platform);
        // XInput's Y is up positive; the joystick's is down positive.
        Run("axis pad 1 ThumbSticks.Left.Y -0.65", "axis joystick 1 analog 1 0.65");
        // One poll after the push, the down half reports a press edge, is held, and reads the
        // rescaled 0.5 from 0.65.
        var down = Read(pad, InputType.PadLeftStickDown);
        Assert.True(down.IsDown && down.IsHeld);
        Assert.Equal(0.5f, down.Value, 4);
        // GetState without UpdateStatus reads the same poll, where the opposite half stays at
        // zero.
        Assert.True(pad.GetState(InputType.PadLeftStickUp).IsZero);
        // A second poll with no new input keeps the half held but drops the down edge.
        Assert.False(Read(pad, InputType.PadLeftStickDown).IsDown);

        // 0.2 is back inside the dead zone, so the next poll shows the release edge and a zero
        // value.
        Run("axis pad 1 ThumbSticks.Left.Y -0.2", "axis joystick 1 analog 1 0.2");
        down = Read(pad, InputType.PadLeftStickDown);
        Assert.True(down.IsUp && !down.IsHeld && down.Value == 0);
    }

    [Theory]
    [InlineData("Linux 6.1 Debian 12 64bit", "Logitech Gamepad F710", typeof(LogitechF710Linux))]
    [InlineData("Linux 6.1 Debian 12 64bit", "Some Pad", typeof(GenericLinux))]
    public void AJoystickGetsTheFirstMappingForItsPlatformAndNameOrElseTheLastResort(string platform, string name, Type mapping)
    {
        // The device is built directly rather than through a started game, so its first poll
        // chooses the mapping from the platform and the name alone.
        Host.Reset();
        SystemInfo.operatingSystem = platform;
        Run("joystick 1 " + name);
        var pad = new GamepadInputDevice(new DeviceId(0));
        pad.UpdateStatus();
        // The null-conditional gives null for a joystick left without a mapping.
        Assert.Equal(mapping, pad.Mapping?.GetType());
        // The joystick counts as attached whether or not a mapping was found; usable follows
        // having one.
        Assert.Equal(new[] { true, mapping != null }, new[] { pad.IsAttached, pad.IsUsable });

        // The D-pad's Y axis is down positive, as on the other Linux pads.
        Run("axis joystick 1 analog 7 1");
        // Only the first row's mapping reads axis 7 at 1 as the D-pad held down; the generic
        // mapping does not.
        Assert.Equal(mapping == typeof(LogitechF710Linux), Read(pad, InputType.PadDPadDown).IsHeld);
    }

    [Fact]
    public void APadJoinsTheLobbyChoosesABunnyGetsReadyAndPlays()
    {
        Play.Start("Main Menu", splash: false);
        // Two Returns go from the main menu through the game settings to the lobby, where the pad
        // joins with A, a short push right changes its bunny and a second A confirms; the Space
        // presses and 200 frames then take the lobby into the match.
        Run("pad 1", "wait 60", "key Return", "wait 60", "key Return", "wait 60",
            "key pad 1 Buttons.A", "axis pad 1 ThumbSticks.Left.X 0.9", "wait 2", "axis pad 1 ThumbSticks.Left.X 0", "key pad 1 Buttons.A",
            "key Space", "key Space", "wait 200");
        // Single picks the one player whose pawn controller reads from the pad.
        var player = UnityEngine.Object.FindObjectsOfType<PlayerInfo>().Single(p => p.PawnController.Source == InputSource.Pad);
        var pawn = player.PawnController.Pawn;
        // Bunny type 1 is the choice made by the push right in the lobby.
        Assert.Equal(1, player.BunnyType);

        var x = pawn.Position.x;
        // Sixty frames of full left stick move the pawn; the right stick is then held up to aim.
        Run("axis pad 1 ThumbSticks.Left.X 1", "wait 60", "axis pad 1 ThumbSticks.Left.X 0", "axis pad 1 ThumbSticks.Right.Y 1", "wait 30");
        Assert.True(pawn.Position.x > x + 1);
        Assert.True(pawn.AimDirection.y > 0.5f);
        // RightShoulder switches the current weapon to the Extinguisher.
        Run("key pad 1 Buttons.RightShoulder", "wait 40");
        Assert.Equal(WeaponId.Extinguisher, pawn.Inventory.CurrentWeapon.Id);
        var fired = pawn.Inventory.CurrentWeapon.LastFireTime;
        // Holding the right trigger for ten frames fires, which moves LastFireTime forward.
        Run("axis pad 1 Triggers.Right 1", "wait 10", "axis pad 1 Triggers.Right 0", "wait 1");
        Assert.True(pawn.Inventory.CurrentWeapon.LastFireTime > fired);
    }

    [Fact]
    public void APadConnectedBeforeAMapStartedFromTheCommandLineGetsAPlayerThatMovesWithTheLeftStick()
    {
        Play.Start();
        // Host.Reset clears what Play.Start loaded, so Program.Main starts from an empty host.
        Host.Reset();
        // Standard input holds what Program.Main reads: a '#' line and a blank line come before
        // the pad connects and 150 frames pass.
        Console.SetIn(new System.IO.StringReader("# a pad first\n\npad 1\nwait 150\n"));
        Program.Main(new[] { "Hills" });
        // Three players, one of them driven by the pad connected before the map began.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<PlayerInfo>().Length);
        var pawn = UnityEngine.Object.FindObjectsOfType<PlayerInfo>().Single(p => p.PawnController.Source == InputSource.Pad).PawnController.Pawn;
        var x = pawn.Position.x;
        Run("axis pad 1 ThumbSticks.Left.X 1", "wait 60");
        Assert.True(pawn.Position.x > x + 1);
    }

    [Fact]
    public void AJoystickNoMappingSupportsShowsAsUnsupportedInTheLobby()
    {
        // No mapping takes "Some Pad" on this platform; on Linux the same name gets GenericLinux,
        // as the mapping test shows.
        SystemInfo.operatingSystem = "Mac OS X 10.11";
        Play.Start("Main Menu", splash: false);
        Run("joystick 1 Some Pad", "wait 60", "key Return", "wait 60", "key Return", "wait 60");
        // The lobby still lists the joystick, marked unsupported.
        Assert.Contains("Gamepad 1 (unsupported)", Play.Texts(Play.Find<MainCanvas>().PlayersView));
    }
}
