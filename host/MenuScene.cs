using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The menu scene (the intro and the main menu hold the same): the main canvas with its views,
/// the button bar, the input and the event system.
/// </summary>
public static class MenuScene
{
    private const float TransitionTime = 0.5f;

    public static void Create()
    {
        Build.Object("Input", null, typeof(InputBroker));
        Build.Object("EventSystem", null, typeof(EventSystem), typeof(UIInputModule));

        var canvasObject = Build.UI("Main Canvas", null, typeof(Settings), typeof(Canvas), typeof(AudioSource), typeof(MainCanvas));
        var canvas = canvasObject.GetComponent<MainCanvas>();
        var root = canvasObject.transform;

        Build.Set(canvas, "MenuBackground", CreateBackground(root));
        Build.Set(canvas, "VersionLabel", Build.Text("Version", root, ""));
        Build.UI("Key Icon Config", root, typeof(KeyIconConfig));
        Build.Set(canvas, "ButtonBar", CreateButtonBar(root));
        foreach (var sound in new[] { "MenuMusic", "CarrotSound", "OkaySound", "CancelSound", "HoverSound", "ToggleSound", "ScreenSwitchFast", "ScreenSwitchMed", "ScreenSwitchSlow" })
        {
            Build.Set(canvas, sound, Build.Sound(sound));
        }

        var select = Spec(ButtonBar.Position.Right, MenuContextAction.Select);
        var confirm = Spec(ButtonBar.Position.Right, MenuContextAction.Confirm);
        var back = Spec(ButtonBar.Position.Left, MenuContextAction.Back);

        canvas.SplashView = View(root, "Splash View", MenuBackground.AniState.FarWriggle, null, "Press any key");
        canvas.SecondView = View(root, "Disclaimer View", MenuBackground.AniState.FarStatic, null,
            "This is a demo: the game is not finished.", confirm);
        canvas.SecondView.gameObject.AddComponent<MenuDisclaimer>();
        canvas.MainMenuView = View(root, "Main Menu View", MenuBackground.AniState.Near, null, "Bunnies", select);
        canvas.GameMenuView = View(root, "Game Menu View", MenuBackground.AniState.Near, null, "Paused", select, back);
        canvas.PlayersView = View(root, "Players View", MenuBackground.AniState.Closeup, canvas.MainMenuView, "Players", back);
        canvas.LoadingView = View(root, "Loading View", MenuBackground.AniState.Closeup, null, "Loading...");
        canvas.ScoreboardView = View(root, "Scoreboard View", MenuBackground.AniState.Near, null, "Scoreboard", confirm);

        var settingsViews = new List<KeyValuePair<string, MenuView>>();
        foreach (var name in new[] { "Play", "Training", "Audio", "Video", "Keys", "Pads" })
        {
            var view = View(root, name + " View", MenuBackground.AniState.Closeup, canvas.MainMenuView, name, back, confirm);
            settingsViews.Add(new KeyValuePair<string, MenuView>(name, view));
        }

        var items = new List<Selectable>();
        foreach (var pair in settingsViews)
        {
            var view = pair.Value;
            items.Add(Item(canvas.MainMenuView.transform, pair.Key, () => canvas.GotoView(view)));
        }
        items.Add(Item(canvas.MainMenuView.transform, "Exit", canvas.ExitGame));
        Build.Column(items.ToArray());
        canvas.MainMenuView.FirstSelected = items[0].gameObject;

        var resume = Item(canvas.GameMenuView.transform, "Resume", canvas.ResumeGame);
        var exitToMenu = Item(canvas.GameMenuView.transform, "Exit to Menu", canvas.ExitToMenu);
        Build.Column(resume, exitToMenu);
        canvas.GameMenuView.FirstSelected = resume.gameObject;
    }

    private static MenuBackground CreateBackground(Transform root)
    {
        var go = Build.UI("Menu Background", root, typeof(Animator), typeof(MenuBackground));
        var controller = new AnimatorController("Entry")
            .AddTransition("Entry", "FarWriggle", "Splash", 1, TransitionTime)
            .AddTransition("Entry", "NoSplash", "Splash", 2, 0);
        foreach (var state in new[] { MenuBackground.AniState.Near, MenuBackground.AniState.Closeup, MenuBackground.AniState.FarStatic, MenuBackground.AniState.Clear })
        {
            controller.AddTransition(null, state.ToString(), "StateId", (int)state, TransitionTime);
        }
        var animator = go.GetComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;

        var background = go.GetComponent<MenuBackground>();
        var planet = Build.UI("Planet", go.transform);
        Build.Set(background, "SkyContainer", Build.UI("Sky", go.transform));
        Build.Set(background, "PlanetContainer", planet);
        Build.Set(background, "PlanetNear", Build.UI<Image>("Planet Near", planet.transform));
        Build.Set(background, "PlanetNearFull", new Sprite { name = "Planet Near Full" });
        Build.Set(background, "FallbackBackground", Build.Inactive(Build.UI("Fallback Background", go.transform)));
        return background;
    }

    private static ButtonBar CreateButtonBar(Transform root)
    {
        var bar = Build.UI<ButtonBar>("Button Bar", root);
        foreach (var position in new[] { "Left", "Middle", "Right" })
        {
            var container = Build.UI(position, bar.transform);
            var group = Build.UI("Label Group", container.transform, typeof(LayoutElement));
            var config = Build.Get(bar, "_" + position.ToLower());
            Build.Set(config, "Container", container);
            Build.Set(config, "Label", Build.Text("Label", group.transform, ""));
            Build.Set(config, "SeparatorLabel", Build.Text("Separator", container.transform, "/"));
            Build.Set(config, "KeyboardIcon", Icon("Keyboard Icon", container.transform));
            Build.Set(config, "GamepadIcon", Icon("Gamepad Icon", container.transform));
        }
        return bar;
    }

    /// <summary>A key icon: a background, a text and four arrows.</summary>
    public static BindingIcon Icon(string name, Transform parent)
    {
        var go = Build.UI(name, parent, typeof(LayoutElement), typeof(BindingIcon));
        var widget = Build.Get(go.GetComponent<KeyIcon>(), "_widget");
        Build.Set(widget, "Container", go.GetComponent<RectTransform>());
        Build.Set(widget, "Background", Build.UI<Image>("Background", go.transform));
        Build.Set(widget, "Text", Build.Text("Text", go.transform, ""));
        foreach (var arrow in new[] { "DownArrow", "UpArrow", "LeftArrow", "RightArrow" })
        {
            Build.Set(widget, arrow, Build.UI<Image>(arrow, go.transform));
        }
        return go.GetComponent<BindingIcon>();
    }

    public static ButtonBar.Spec Spec(ButtonBar.Position position, MenuContextAction action)
    {
        return new ButtonBar.Spec { Position = position, Action = action };
    }

    public static MenuView View(Transform root, string name, MenuBackground.AniState state, MenuView previous, string title, params ButtonBar.Spec[] bar)
    {
        var view = Build.Inactive(Build.UI(name, root, typeof(MenuView))).GetComponent<MenuView>();
        view.BackgroundState = state;
        view.PreviousView = previous;
        view.InitialBar = bar;
        Build.Text("Title", view.transform, title);
        return view;
    }

    /// <summary>A menu button, whose click the editor would have wired.</summary>
    public static Button Item(Transform parent, string label, UnityAction onClick)
    {
        var button = Build.UI<Button>(label + " Button", parent);
        button.onClick.AddListener(onClick);
        button.gameObject.AddComponent<MenuButton>().Action = MenuContextAction.Select;
        Build.Text("Label", button.transform, label);
        return button;
    }
}
