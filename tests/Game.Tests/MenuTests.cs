/*
 * Checks the menu flow from start-up: splash, then the next view, then the main menu; arrow and
 * Return navigation with wrap-around; the button bar's labels; and that the exit entry ends a real
 * host process.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void StartsAtTheSplashThenDisclaimerThenMainMenu()
    {
        // The count is read first so the test checks the difference, one initialization per start,
        // however many earlier tests ran.
        var steam = Steam.InitializeCount;
        Play.Start();
        Play.Wait(1);
        var canvas = Play.Find<MainCanvas>();
        Assert.Same(canvas.SplashView, Play.View);
        Assert.Equal(steam + 1, Steam.InitializeCount);
        Assert.Contains("v0.87 DEMO", Play.Texts(canvas));

        Play.Key(KeyCode.Space);
        Play.Wait(1);
        Assert.Same(canvas.SecondView, Play.View);

        Play.Key(KeyCode.Return);
        Play.Wait(1);
        Assert.Same(canvas.MainMenuView, Play.View);
        Assert.Equal("Play Button", Play.Selected.name);
        // Moving through the views does not initialize again.
        Assert.Equal(steam + 1, Steam.InitializeCount);
    }

    [Fact]
    public void ArrowsMoveTheSelectionReturnActivatesAndEscapeGoesBack()
    {
        Play.Start("Main Menu", splash: false);
        Play.Wait(1);
        var canvas = Play.Find<MainCanvas>();
        Assert.Same(canvas.MainMenuView, Play.View);

        Play.Key(KeyCode.DownArrow);
        Play.Key(KeyCode.DownArrow);
        // Two Downs from Play reach Audio, with Training between.
        Assert.Equal("Audio Button", Play.Selected.name);
        Play.Key(KeyCode.UpArrow);
        Assert.Equal("Training Button", Play.Selected.name);
        Play.Key(KeyCode.UpArrow);
        Play.Key(KeyCode.UpArrow);
        // Up from the first entry, Play, wraps to the last, Exit; the Down after it returns to
        // Play.
        Assert.Equal("Exit Button", Play.Selected.name);
        Play.Key(KeyCode.DownArrow);

        Play.Key(KeyCode.Return);
        Play.Wait(1);
        Assert.Equal("Play View", Play.View.name);

        Play.Key(KeyCode.Escape);
        Play.Wait(1);
        Assert.Same(canvas.MainMenuView, Play.View);
        // Escape returns to the main menu with the opening button still selected.
        Assert.Equal("Play Button", Play.Selected.name);
    }

    [Fact]
    public void ButtonBarShowsTheViewsLabelsWithTheirKeyIcons()
    {
        Play.Start("Main Menu", splash: false);
        Play.Wait(1);
        var bar = Play.Find<ButtonBar>();
        // The bar's texts come in hierarchy order, each action's label followed by its key and pad
        // icons.
        Assert.Equal(new[] { "Select", "/", "Enter", "A" }, Play.Texts(bar));

        Play.Key(KeyCode.Return);
        Play.Wait(1);
        Assert.Equal(new[] { "Back", "/", "Esc", "B", "Confirm", "/", "Enter", "A" }, Play.Texts(bar));
    }

    [Fact]
    public void ExitEndsTheProcess()
    {
        // The host runs as its own dotnet process from the test output folder, so exiting can end
        // it without ending the test run.
        var host = Path.Combine(Path.GetDirectoryName(typeof(Scenes).Assembly.Location), "host.dll");
        var start = new ProcessStartInfo("dotnet", "\"" + host + "\" \"Main Menu\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        // Its own persistent data folder keeps its saves apart from those of other tests.
        start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Path.GetTempPath(), "bunnies-tests", "exit");
        using (var process = Process.Start(start))
        {
            // Commands go in on stdin, which is then closed; Up from Play selects Exit and Return
            // quits, so the second dump never runs.
            process.StandardInput.Write("wait 60\nkey A\nwait 40\nkey Return\nwait 40\ndump\nkey UpArrow\nkey Return\nwait 5\ndump\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            Assert.Contains("selected: Play Button", output);
            // Exactly one selected line shows the process stopped before the last dump.
            Assert.Single(output.Split('\n'), l => l.StartsWith("selected:"));
        }
    }
}
