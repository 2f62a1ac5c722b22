/*
 * Checks that each settings view of the main menu changes its values by arrow keys, applies them
 * to the engine, and keeps them across a restart. The constructor starts a fresh main menu with
 * its own user data for every test, and Open walks down from the current selection and opens the
 * view there, so its count depends on where the selection is. Rebind, Shown and PadTap are the
 * small steps the tests combine: start listening for a binding and press a key, read a widget's
 * value label, and tap a pad button for one frame.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XInputDotNetPure;
using Xunit;

public class SettingsTests
{
    private const KeyCode Up = KeyCode.UpArrow, Down = KeyCode.DownArrow, Left = KeyCode.LeftArrow, Right = KeyCode.RightArrow;

    public SettingsTests()
    {
        // xUnit builds a new instance per test, so each test starts at the main menu with fresh
        // data.
        Play.Start("Main Menu", splash: false);
        Play.Wait(1);
    }

    private static void Keys(params KeyCode[] keys)
    {
        foreach (var key in keys) Play.Key(key);
    }

    /// <summary>Goes down the menu by the given items and opens that view.</summary>
    private static MenuView Open(int down)
    {
        // Counts are relative to the selection: from Play Button, 0 is game setup, 1 training, 2
        // audio, 3 video, 4 keyboard bindings and 5 pads; after Escape the selection stays on the
        // opening button, so a second Open(2) from Audio lands on keyboard bindings.
        Keys(Enumerable.Repeat(Down, down).Append(KeyCode.Return).ToArray());
        Play.Wait(1);
        return Play.View;
    }

    /// <summary>Chooses the selected action of a bind view and presses a key for it.</summary>
    private static void Rebind(KeyCode key)
    {
        // The button shows "<press button>" after these three frames, and the next key is taken as
        // the binding.
        Play.Key(KeyCode.Return, 3);
        Play.Key(key);
    }

    private static string Shown(MenuView view, string widget)
    {
        // The last Text under a widget is its value label, after the caption.
        return view.transform.Find(widget).GetComponentsInChildren<Text>().Last().text;
    }

    private static void PadTap(Func<GamePadState, GamePadState> press)
    {
        // Idle(true) is a connected pad with nothing pressed; the press lasts one step and the
        // release another, giving one down and one up edge.
        GamePad.SetState(PlayerIndex.One, press(GamePadState.Idle(true)));
        Host.Step();
        GamePad.SetState(PlayerIndex.One, GamePadState.Idle(true));
        Host.Step();
    }

    [Fact]
    public void AudioSlidersSetTheVolumesThatAudioManagerApplies()
    {
        var view = Open(2);
        // Left lowers music; Down, then two Lefts, lower effects.
        Keys(Left, Down, Left, Left);
        Assert.Equal(new[] { "Audio", "Music", "75%", "Effects", "90%" }, Play.Texts(view));
        // Music volume goes to the AudioManager's source and effects to the global listener
        // volume.
        Assert.Equal(0.75f, Play.Find<AudioManager>().GetComponent<AudioSource>().volume, 4);
        Assert.Equal(0.9f, AudioListener.volume, 4);
    }

    [Fact]
    public void VideoOptionsChangeAndAreApplied()
    {
        var settings = Play.Find<Settings>();
        // Expectations are worked out before any change: the next resolution with wrap, so index 3
        // of 4 gives (3 + 1) % 4 = 0, and quality one lower with wrap, adding the count first so
        // level 0 of 6 gives (0 + 6 - 1) % 6 = 5 rather than -1.
        var resolution = Screen.resolutions[(settings.Resolution.Get() + 1) % Screen.resolutions.Length];
        var quality = (QualitySettings.GetQualityLevel() + QualitySettings.names.Length - 1) % QualitySettings.names.Length;
        var fullScreen = !Screen.fullScreen;
        var vSync = QualitySettings.vSyncCount == 0 ? 1 : 0;
        try
        {
            var view = Open(3);
            // A change on each row with Down between: HUD size up, next resolution, lower quality,
            // then full screen, vsync and blood toggled.
            Keys(Right, Down, Right, Down, Left, Down, Right, Down, Right, Down, Right);
            Assert.Equal(1.1f, settings.HudSize.Get(), 4);
            Assert.Equal(new[] { resolution.width, resolution.height }, new[] { Screen.width, Screen.height });
            Assert.Equal(resolution.width + " x " + resolution.height, Shown(view, "Resolution Select"));
            Assert.Equal(quality, QualitySettings.GetQualityLevel());
            Assert.Equal(fullScreen, Screen.fullScreen);
            Assert.Equal(vSync, QualitySettings.vSyncCount);
            Assert.False(settings.Blood.Get());
            Assert.Equal("Off", Shown(view, "Blood Select"));
        }
        finally
        {
            // Puts back a fixed screen mode even when an assertion fails.
            Screen.SetResolution(1280, 720, true);
        }
    }

    [Fact]
    public void GameSetupChangesThenReturnGoesOnToThePlayers()
    {
        var view = Open(0);
        // Each change is followed by Up, so every change lands on a different widget of the setup
        // view.
        Keys(Right, Up, Right, Up, Left, Up, Right, Up, Left, Up, Right, Up, Left, Up, Right);
        Assert.Equal(new[]
        {
            "Play", "Mode", "Gun Game", "Map", "Hills", "Respawn Time", "2.5s", "Weapons", "50%", "Ammo Packs", "20%",
            "Medkits", "20%", "Crate Limit", "11", "Time Limit", "14 min.", "Score Limit", "1",
        }, Play.Texts(view));
        // A new GameSettings loaded from storage shows the changes were saved as they were made,
        // without leaving the view.
        var saved = new GameSettings();
        saved.Load();
        Assert.Equal(new[] { 1, 11, 14, 1 }, new[] { saved.GameMode.Get(), saved.MaxCrates.Get(), saved.TimeLimit.Get(), saved.ScoreLimit.Get() });

        Play.Key(KeyCode.Return);
        Play.Wait(1);
        // Return on the setup view goes on to the lobby.
        Assert.Same(Play.Find<MainCanvas>().PlayersView, Play.View);
    }

    [Fact]
    public void TrainingSetupChoosesTheBotCountAndTheBunny()
    {
        var view = Open(1);
        // One Right on bots, Down, one Right on bunny: the bot count becomes 4 and the bunny 1,
        // shown as Sharpy.
        Keys(Right, Down, Right);
        Assert.Equal(new[] { "4", "Sharpy" }, new[] { Shown(view, "Bots Slider"), Shown(view, "Bunny Select") });
        var settings = view.GetComponent<TrainingSettingsView>().Settings;
        Assert.Equal(new[] { 4, 1 }, new[] { settings.BotCount.Get(), settings.BunnyType.Get() });
    }

    [Fact]
    public void ARebindTakesTheKeyFromTheActionThatHadItAndEscapeCancelsListening()
    {
        var view = Open(4);
        // Two Downs select Move Up of keyboard 1.
        Keys(Down, Down);
        Play.Key(KeyCode.Return, 3);
        Assert.Equal("<press button>", Shown(view, "Keyboard 1/Move Up Button"));
        // D was Move Right's key; taking it for Move Up leaves Move Right unbound, so one key does
        // not drive two actions.
        Play.Key(KeyCode.D);
        Assert.Equal(new[] { "D", "<unbound>" }, new[] { Shown(view, "Keyboard 1/Move Up Button"), Shown(view, "Keyboard 1/Move Right Button") });
        var table = Play.Find<Settings>().Keyboard1.Get();
        Assert.Equal(new[] { InputType.KeyD }, table.MoveUp.Bound);
        Assert.Empty(table.MoveRight.Bound);

        // Escape while listening cancels: the view stays open and Move Up keeps D.
        Rebind(KeyCode.Escape);
        Play.Wait(1);
        Assert.Same(view, Play.View);
        Assert.Equal("D", Shown(view, "Keyboard 1/Move Up Button"));
        Assert.Equal(new[] { InputType.KeyD }, table.MoveUp.Bound);
    }

    [Fact]
    public void PadsRebindTheSensitivitySlidersChangeTheTableAndYResets()
    {
        // A connected idle pad lets the pads view take pad presses; finally disconnects it so
        // later tests see no pad.
        GamePad.SetState(PlayerIndex.One, GamePadState.Idle(true));
        try
        {
            var view = Open(5);
            // Left lowers move sensitivity to 0.9, three Downs select Move Down, and Return starts
            // listening.
            Keys(Left, Down, Down, Down);
            Play.Key(KeyCode.Return, 3);
            PadTap(s => { s.Buttons.A = ButtonState.Pressed; return s; });
            var settings = Play.Find<Settings>();
            var table = settings.Gamepad.Get();
            Assert.Equal(new[] { InputType.PadA }, table.MoveDown.Bound);
            // A is also on Move Up by default, as the reset below shows, so the rebind took it off
            // Move Up.
            Assert.Equal(new[] { InputType.PadLeftStickUp }, table.MoveUp.Bound);
            Assert.Equal(0.9f, table.MoveSensitivity, 4);
            Assert.Equal(new[] { "0.9x", "A" }, new[] { Shown(view, "Gamepad/Move Sensitivity Slider"), Shown(view, "Gamepad/Move Down Button") });

            // Y resets the pad table: sensitivity back to 1.0 and the default bindings, with A on
            // Move Up again and Move Down on the left stick.
            PadTap(s => { s.Buttons.Y = ButtonState.Pressed; return s; });
            table = settings.Gamepad.Get();
            Assert.Equal(new[] { InputType.PadLeftStickUp, InputType.PadA }, table.MoveUp.Bound);
            Assert.Equal(1f, table.MoveSensitivity);
            Assert.Equal(new[] { "1.0x", "Left Stick Down" }, new[] { Shown(view, "Gamepad/Move Sensitivity Slider"), Shown(view, "Gamepad/Move Down Button") });
        }
        finally
        {
            GamePad.SetState(PlayerIndex.One, GamePadState.Idle(false));
        }
    }

    [Fact]
    public void ChangedValuesAreStillThereAfterARestart()
    {
        // Music is changed and the view left with Escape; Open(2) from Audio then reaches keyboard
        // bindings, where Move Up is rebound to D.
        Open(2);
        Play.Key(Left);
        Play.Key(KeyCode.Escape);
        Play.Wait(1);
        Open(2);
        Keys(Down, Down);
        Rebind(KeyCode.D);

        // Restart reloads with the same user data, so both changes come back.
        Play.Restart();
        Play.Wait(1);
        Assert.Equal("75%", Shown(Open(2), "Music Slider"));
        Assert.Equal(0.75f, Play.Find<AudioManager>().GetComponent<AudioSource>().volume, 4);
        Play.Key(KeyCode.Escape);
        Play.Wait(1);
        // Open(2) from Audio again reaches keyboard bindings.
        var keys = Open(2);
        Assert.Equal(new[] { "D", "<unbound>" }, new[] { Shown(keys, "Keyboard 1/Move Up Button"), Shown(keys, "Keyboard 1/Move Right Button") });
    }

    [Fact]
    public void SlidersStopAtTheirLimitsAndASelectClampsToItsLastOption()
    {
        var view = Open(1);
        // One Right takes bots to 4, as the training test shows, so five would reach 8; the slider
        // stops at 7.
        Keys(Enumerable.Repeat(Right, 5).ToArray());
        var settings = view.GetComponent<TrainingSettingsView>().Settings;
        Assert.Equal(7, settings.BotCount.Get());
        // Seven Lefts from 7 would reach 0; the slider stops at 1.
        Keys(Enumerable.Repeat(Left, 7).ToArray());
        Assert.Equal("1", Shown(view, "Bots Slider"));
        Assert.Equal(1, settings.BotCount.Get());

        var bunny = view.transform.Find("Bunny Select").GetComponent<MenuSelect>();
        // Options.Count is one past the last index; setting it clamps to the last option, and the
        // settings get that value.
        bunny.Current = bunny.Options.Count;
        Assert.Equal(MenuPlayerSlot.BunnyNames.Last(), bunny.CurrentLabel.text);
        Assert.Equal(MenuPlayerSlot.BunnyNames.Length - 1, settings.BunnyType.Get());
    }

    [Fact]
    public void F1ResetsBothKeyboardsToTheDefaultsAndTheResetIsKept()
    {
        var settings = Play.Find<Settings>();
        // The tables are changed directly, so Notify is called to let the views see each change.
        settings.Keyboard1.Get().MoveSensitivity = 2;
        settings.Keyboard1.Notify();
        settings.Keyboard2.Get().Fire.Bound.Clear();
        settings.Keyboard2.Notify();
        var view = Open(4);
        Assert.Equal(new[] { "2.0x", "<unbound>" }, new[] { Shown(view, "Keyboard 1/Move Sensitivity Slider"), Shown(view, "Keyboard 2/Fire Button") });

        // F1 resets both keyboard tables to their defaults; the restart then shows the reset was
        // saved.
        Play.Key(KeyCode.F1);
        Assert.Equal(new[] { "1.0x", "Right Control" }, new[] { Shown(view, "Keyboard 1/Move Sensitivity Slider"), Shown(view, "Keyboard 2/Fire Button") });
        Play.Restart();
        Play.Wait(1);
        settings = Play.Find<Settings>();
        Assert.Equal(1f, settings.Keyboard1.Get().MoveSensitivity);
        Assert.Equal(new[] { InputType.KeyRightControl }, settings.Keyboard2.Get().Fire.Bound);
    }
}
