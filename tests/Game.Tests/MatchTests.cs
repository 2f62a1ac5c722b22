/*
 * Plays whole matches from the lobby with both keyboards, checking the chosen mode, time and score
 * limits, pause menu and scoreboard. EnterLobby and StartMatch drive the menus by key presses and
 * take an optional callback that edits the GameSettings of the settings view before it is left, so
 * each test sets only the rule it checks. Players is sorted by PlayerNumber, so index 0 is player
 * 1, and Kill deals a lethal hit from one index to another without any aiming. Time passes only
 * through Play.Wait, at 60 frames a second.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A match started from the lobby: its rules, the scoreboard, pause and exit.</summary>
public class MatchTests
{
    private static MainCanvas Canvas
    {
        get { return Play.Find<MainCanvas>(); }
    }

    private static PlayerInfo[] Players
    {
        // FindObjectsOfType gives no set order, so the sort keeps each index on the same player
        // across calls.
        get { return UnityEngine.Object.FindObjectsOfType<PlayerInfo>().OrderBy(p => p.PlayerNumber).ToArray(); }
    }

    /// <summary>From the main menu: the game settings, then the lobby, where both keyboards join.</summary>
    private static void EnterLobby(Action<GameSettings> configure = null)
    {
        Play.Start("Main Menu", splash: false);
        Play.Wait(1);
        Play.Key(KeyCode.Return);
        Play.Wait(1);
        // The callback edits the settings while the game settings view is open, before Return
        // moves on to the lobby.
        if (configure != null)
            configure(Canvas.GetComponentInChildren<GameSettingsView>().Settings);
        Play.Key(KeyCode.Return);
        Play.Wait(1);
        // Space and Return join the two keyboards in the lobby.
        Play.Key(KeyCode.Space);
        Play.Key(KeyCode.Return);
    }

    private static void StartMatch(Action<GameSettings> configure = null)
    {
        EnterLobby(configure);
        // Pressed again in the lobby, Space and Return ready both keyboards, which starts the map;
        // 3.5 seconds (210 frames) cover the load.
        Play.Key(KeyCode.Space);
        Play.Key(KeyCode.Return);
        Play.Wait(3.5f);
    }

    private static void Kill(int victim, int killer)
    {
        var pawn = Players[victim].PawnController.Pawn;
        // Damage of twice the current health, credited to the killer's player, makes the hit
        // lethal and scores it for the killer.
        pawn.OnHit(new ShotHitActor { Player = Players[killer], Actor = pawn, Direction = Vector2.right }, 2 * pawn.Health);
    }

    [Fact]
    public void TheLobbyStartsTheChosenMapWhenAllWhoJoinedAreReady()
    {
        EnterLobby(settings => settings.PlayerRespawnTime.Set(1));
        var slots = Canvas.PlayersView.GetComponentsInChildren<MenuPlayerSlot>();
        Assert.Equal(2, slots.Count(s => s.Joined));
        // D, Space and Backspace cut the joined slots from two to one while the lobby stays open.
        Play.Key(KeyCode.D);
        Play.Key(KeyCode.Space);
        Play.Key(KeyCode.Backspace);
        Assert.Equal(1, slots.Count(s => s.Joined));
        Assert.Same(Canvas.PlayersView, Play.View);
        // Two Returns then start the load; 0.2 s in, the loading view shows.
        Play.Key(KeyCode.Return);
        Play.Key(KeyCode.Return);
        Play.Wait(0.2f);
        Assert.Same(Canvas.LoadingView, Play.View);

        Play.Wait(3);
        Assert.Equal("Hills", Host.ActiveScene.name);
        Assert.IsType<DeathmatchMode>(Play.Find<GameInfo>().CurrentMode);
        // Bunny types 1 and 0 by player number give the names Sharpy and Psycho.
        Assert.Equal(new[] { 1, 0 }, Players.Select(p => p.BunnyType));
        Assert.Equal(new[] { "Sharpy", "Psycho" }, Players.Select(p => p.PawnController.Pawn.PublicName));
        // No menu view is shown once play begins.
        Assert.Null(Play.View);
    }

    [Fact]
    public void AMatchEndsAtTheTimeLimitAndAFullTieHasNoWinner()
    {
        // Time limit 1 is one minute: the 3.5 s of StartMatch plus 55 s is 58.5 s, still in play,
        // and 3 more seconds pass the 60 s mark.
        StartMatch(settings => settings.TimeLimit.Set(1));
        Play.Wait(55);
        Assert.Null(Play.View);
        Play.Wait(3);
        Assert.Same(Canvas.ScoreboardView, Play.View);
        // With no kills every player is tied, and a full tie sets no winner.
        Assert.All(Players, p => Assert.False(p.Winner));
    }

    [Fact]
    public void WithoutLimitsTheTimerCountsUpAndKillsDoNotEndTheMatch()
    {
        // Zero turns both limits off.
        StartMatch(settings => { settings.TimeLimit.Set(0); settings.ScoreLimit.Set(0); });
        Kill(1, 0);
        var mode = Play.Find<GameInfo>().CurrentMode;
        var time = mode.GetGameTime();
        Play.Wait(2);
        // Two seconds are 120 frames, and the game time rises by about that much, so it counts up;
        // the ±0.1 range allows for frame rounding.
        Assert.InRange(mode.GetGameTime() - time, 1.9f, 2.1f);
        // The earlier kill did not bring up the scoreboard.
        Assert.Null(Play.View);
    }

    [Fact]
    public void TheScoreboardListsWinnersFirstThenByKillsAndReturnGoesBackToTheMainMenu()
    {
        StartMatch(settings => settings.ScoreLimit.Set(1));
        // With score limit 1, player 2 (index 1) killing player 1 gives player 2 the one point,
        // the win and the end of the match.
        Kill(0, 1);
        Play.Wait(1);
        var rows = Canvas.ScoreboardView.GetComponentsInChildren<MenuScoreboardRow>();
        // Rows list the winner first, then the rest by kills.
        Assert.Equal(new[] { "Player 2", "Player 1" }, rows.Select(r => r.Name.text));
        Assert.Equal(new[] { "1", "0" }, rows.Select(r => r.Score.text));
        Assert.Equal(new[] { true, false }, rows.Select(r => r.Victory.enabled));

        // Return on the scoreboard loads the main menu scene; a further Return opens the Play view
        // from there.
        Play.Key(KeyCode.Return);
        Play.Wait(2);
        Assert.Equal("Main Menu", Host.ActiveScene.name);
        Assert.Same(Canvas.MainMenuView, Play.View);
        Play.Key(KeyCode.Return);
        Play.Wait(1);
        Assert.Equal("Play View", Play.View.name);
    }

    [Fact]
    public void EscapePausesResumeContinuesAndExitGoesToTheMainMenu()
    {
        StartMatch();
        // The camera is taken before pausing so its effect can be compared afterwards.
        var camera = Players[0].PlayerView.SplitCamera;
        Play.Key(KeyCode.Escape);
        Play.Wait(1);
        // Pausing stops time and turns the camera grey.
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(SplitCamera.ImageEffect.Grayscale, camera.Effect);
        Assert.Same(Canvas.GameMenuView, Play.View);
        var time = Play.Find<GameInfo>().CurrentMode.GetGameTime();
        Play.Wait(1);
        // Game time stays still through a second of frames while paused.
        Assert.Equal(time, Play.Find<GameInfo>().CurrentMode.GetGameTime());

        // Return activates the first menu entry, which resumes time and restores the camera.
        Play.Key(KeyCode.Return);
        Play.Wait(1);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(SplitCamera.ImageEffect.None, camera.Effect);
        Assert.Null(Play.View);

        Play.Key(KeyCode.Escape);
        Play.Wait(1);
        // DownArrow selects the entry below resume, which exits to the main menu and leaves the
        // time scale at 1.
        Play.Key(KeyCode.DownArrow);
        Play.Key(KeyCode.Return);
        Play.Wait(2);
        Assert.Equal("Main Menu", Host.ActiveScene.name);
        Assert.Equal(1, Time.timeScale);
    }

    [Theory]
    [InlineData("team", typeof(TeamDeathmatchMode))]
    [InlineData("getcarrot", typeof(GetTheCarrotMode))]
    public void TheHiddenModesStartWhenTheMapChoosesThem(string mode, Type type)
    {
        // The mode is set before Play.Start so the map starts with it, and cleared in finally,
        // even if the start throws, to keep it out of later tests.
        Scenes.DebugGameMode = mode;
        try
        {
            Play.Start("Hills");
            Play.Wait(0.5f);
        }
        finally
        {
            Scenes.DebugGameMode = null;
        }
        Assert.IsType(type, Play.Find<GameInfo>().CurrentMode);
        // In the carrot mode every player view starts with the shop open and the HUD hidden.
        if (type == typeof(GetTheCarrotMode))
            Assert.All(UnityEngine.Object.FindObjectsOfType<PlayerView>(), v => Assert.True(v.Shop.activeSelf && !v.HudVisible));
    }

    [Fact]
    public void GunGameMovesAPlayerUpTheLadderEveryTwoKillsAndTheLastLevelWins()
    {
        // Mode 1 is gun game, as the type check below confirms.
        StartMatch(settings => settings.GameMode.Set(1));
        var mode = Play.Find<GameInfo>().CurrentMode;
        Assert.IsType<GunGameMode>(mode);
        // Player 1 starts on the bazooka, with the extinguisher alongside.
        Assert.Equal(new[] { WeaponId.Bazooka, WeaponId.Extinguisher }, Players[0].PawnController.Pawn.Inventory.Weapons.Select(w => w.Id));
        Kill(1, 0);
        // The wait lets the victim respawn so the second kill has a pawn to hit.
        Play.Wait(3);
        Kill(1, 0);
        // Two kills move player 1 one rung up, to the grenade launcher.
        Assert.Equal(new[] { WeaponId.GrenadeLauncher, WeaponId.Extinguisher }, Players[0].PawnController.Pawn.Inventory.Weapons.Select(w => w.Id));

        // Build.Get reads the private _playerLevel dictionary so the test can skip ahead on the
        // ladder instead of scoring every kill.
        var levels = (System.Collections.Generic.Dictionary<BasePlayerInfo, int>)Build.Get(mode, "_playerLevel");
        // From level 16 one more kill ends the match with player 1 as the only winner.
        levels[Players[0]] = 16;
        // Another wait for the respawn before the last kill.
        Play.Wait(3);
        Kill(1, 0);
        Play.Wait(1);
        Assert.Same(Canvas.ScoreboardView, Play.View);
        Assert.Equal(new[] { true, false }, Players.Select(p => p.Winner));
    }

    [Fact]
    public void TrainingSpawnsTheChosenBotsWithRandomWeaponsWhoAttackAndTheChosenBunnyForTheHuman()
    {
        Play.Start("Main Menu", splash: false);
        Play.Wait(1);
        // Down and Return open the training settings, the second main menu entry.
        Play.Key(KeyCode.DownArrow);
        Play.Key(KeyCode.Return);
        Play.Wait(1);
        var settings = Canvas.GetComponentInChildren<TrainingSettingsView>().Settings;
        // Two bots and bunny 3 are set on the view's settings before Return starts training.
        settings.BotCount.Set(2);
        settings.BunnyType.Set(3);
        Play.Key(KeyCode.Return);
        // Eight seconds give the bots time to spawn and fire.
        Play.Wait(8);

        Assert.IsType<TrainingMode>(Play.Find<GameInfo>().CurrentMode);
        // The one human player gets bunny 3, Bunita.
        Assert.Equal("Bunita", Players.Single().PawnController.Pawn.PublicName);
        var bots = UnityEngine.Object.FindObjectsOfType<AIPlayerInfo>();
        Assert.Equal(2, bots.Length);
        // Every bot has fired at least one of its weapons, so they attack on their own.
        Assert.All(bots, bot => Assert.Contains(bot.PawnController.Pawn.Inventory.Weapons, w => w.LastFireTime > 0));
    }
}
