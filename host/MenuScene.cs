/*
 * Builds the menu scene in code: input and event system first, then one main canvas whose
 * MainCanvas gets the background, version label, button bar, sounds and every menu view. View
 * creates each view inactive, with its background state, previous view, title and button-bar
 * specs. CreateSettingsViews, CreateLobby and CreateScoreboard then add the components that run
 * those views. Slider, Select, Icon and Item build the widgets and set their fields by name
 * through Build.Set. The settings views must be made in the order Play, Training, Audio, Video,
 * Keys, Pads, because later code picks them by index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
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
    /// <summary>
    /// Cross-fade time for the background animator's transitions; the NoSplash transition uses 0
    /// instead.
    /// </summary>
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
        // Each name is both the MainCanvas field that is set and the name of the sound built for
        // it.
        foreach (var sound in new[] { "MenuMusic", "CarrotSound", "OkaySound", "CancelSound", "HoverSound", "ToggleSound", "ScreenSwitchFast", "ScreenSwitchMed", "ScreenSwitchSlow" })
        {
            Build.Set(canvas, sound, Build.Sound(sound));
        }

        // Button-bar specs shared by several views: select and confirm on the right, back on the
        // left.
        var select = Spec(ButtonBar.Position.Right, MenuContextAction.Select);
        var confirm = Spec(ButtonBar.Position.Right, MenuContextAction.Confirm);
        var back = Spec(ButtonBar.Position.Left, MenuContextAction.Back);

        canvas.SplashView = View(root, "Splash View", MenuBackground.AniState.FarWriggle, null, "Press any key");
        canvas.SecondView = View(root, "Disclaimer View", MenuBackground.AniState.FarStatic, null,
            "This is a demo: the game is not finished.", confirm);
        // The disclaimer view is stored as SecondView and also gets a MenuDisclaimer component.
        canvas.SecondView.gameObject.AddComponent<MenuDisclaimer>();
        canvas.MainMenuView = View(root, "Main Menu View", MenuBackground.AniState.Near, null, "Bunnies", select);
        canvas.GameMenuView = View(root, "Game Menu View", MenuBackground.AniState.Near, null, "Paused", select, back);
        canvas.PlayersView = View(root, "Players View", MenuBackground.AniState.Closeup, canvas.MainMenuView, "Players", back);
        canvas.LoadingView = View(root, "Loading View", MenuBackground.AniState.Closeup, null, "Loading...");
        canvas.ScoreboardView = View(root, "Scoreboard View", MenuBackground.AniState.Near, null, "Scoreboard", confirm);

        var reset = Spec(ButtonBar.Position.Middle, MenuContextAction.ResetToDefaults);
        var settingsViews = new List<KeyValuePair<string, MenuView>>();
        foreach (var name in new[] { "Play", "Training", "Audio", "Video", "Keys", "Pads" })
        {
            // Keys and Pads get back, reset-to-defaults in the middle, and select; the other four
            // views get back and confirm.
            var bind = name == "Keys" || name == "Pads";
            var view = View(root, name + " View", MenuBackground.AniState.Closeup, canvas.MainMenuView, name, bind ? new[] { back, reset, select } : new[] { back, confirm });
            settingsViews.Add(new KeyValuePair<string, MenuView>(name, view));
        }
        // ConvertAll keeps the list's order, which CreateSettingsViews depends on: index 0 is Play
        // and index 5 is Pads.
        CreateSettingsViews(settingsViews.ConvertAll(pair => pair.Value).ToArray());
        // The players view goes back to Play rather than the main menu passed above, and its bar
        // becomes back and join.
        canvas.PlayersView.PreviousView = settingsViews[0].Value;
        canvas.PlayersView.InitialBar = new[] { back, Spec(ButtonBar.Position.Right, MenuContextAction.Join) };
        // The lobby gets the Play view's GameSettingsView, which CreateSettingsViews added just
        // before this call.
        CreateLobby(canvas.PlayersView, settingsViews[0].Value.GetComponent<GameSettingsView>());
        CreateScoreboard(canvas.ScoreboardView);
        Build.Object("Audio Manager", null, typeof(AudioManager)).GetComponent<AudioSource>().clip = Build.Sound("Music", 120).AudioClip;

        var items = new List<Selectable>();
        // One main-menu button per settings view, in the same order, followed by Exit. Each lambda
        // captures the view from its own iteration, so each button opens its own view.
        foreach (var pair in settingsViews)
        {
            var view = pair.Value;
            items.Add(Item(canvas.MainMenuView.transform, pair.Key, () => canvas.GotoView(view)));
        }
        items.Add(Item(canvas.MainMenuView.transform, "Exit", canvas.ExitGame));
        Build.Column(items.ToArray());
        // The Play button is the main menu's first selected object.
        canvas.MainMenuView.FirstSelected = items[0].gameObject;

        // The pause menu holds only Resume and Exit to Menu, with Resume selected first.
        var resume = Item(canvas.GameMenuView.transform, "Resume", canvas.ResumeGame);
        var exitToMenu = Item(canvas.GameMenuView.transform, "Exit to Menu", canvas.ExitToMenu);
        Build.Column(resume, exitToMenu);
        canvas.GameMenuView.FirstSelected = resume.gameObject;
    }

    /// <summary>The game setup, training, audio, video, keys and pads views: their settings component and widgets.</summary>
    private static void CreateSettingsViews(MenuView[] views)
    {
        var play = views[0].transform;
        // Play gets the mode select followed by the eight shared game widgets, nine in one column.
        Fill(play, typeof(GameSettingsView), new object[] { "_modeSelect", Select(play, "Mode") }.Concat(GameWidgets(play)).ToArray());

        var training = views[1].transform;
        // Training puts the bot slider and bunny select before the shared game widgets; its AI
        // prefab is built from a RandomAIPlayer object.
        var trainingView = Fill(training, typeof(TrainingSettingsView), new object[]
        {
            "_botCountSlider", Slider(training, "Bots", MenuSliderSettings.ValueType.Integer, 1),
            "_bunnySelect", Select(training, "Bunny"),
        }.Concat(GameWidgets(training)).ToArray());
        Build.Set(trainingView, "_aiPrefab", Build.Prefab(() => Build.Object("AI Player", null, typeof(RandomAIPlayer)).GetComponent<RandomAIPlayer>()));

        var audio = views[2].transform;
        Fill(audio, typeof(AudioSettingsView),
            "_musicSlider", Slider(audio, "Music", MenuSliderSettings.ValueType.Percent, 0.05f),
            "_effectsSlider", Slider(audio, "Effects", MenuSliderSettings.ValueType.Percent, 0.05f));

        var video = views[3].transform;
        Fill(video, typeof(VideoSettingsView),
            "_hudSlider", Slider(video, "HUD Size", MenuSliderSettings.ValueType.Multiplier, 0.1f),
            "_resolutionSelect", Select(video, "Resolution"),
            "_qualitySelect", Select(video, "Quality"),
            "_fullScreenSelect", Select(video, "Full Screen"),
            "_vSyncSelect", Select(video, "VSync"),
            "_bloodSelect", Select(video, "Blood"));

        // Keys gets two button sets, one per keyboard, and each set is its own column.
        var keys = views[4].gameObject.AddComponent<BindKeysView>();
        var keyboard1 = ButtonSet(keys, "_keyboard1", "Keyboard 1");
        var keyboard2 = ButtonSet(keys, "_keyboard2", "Keyboard 2");
        // From index 2 on, entries at the same index link sideways: right from keyboard 1 to
        // keyboard 2, and left from keyboard 2 back to keyboard 1. The first two entries of each
        // set get no sideways link. Both sets come from the same type, so their lengths match.
        for (var i = 2; i < keyboard1.Length; i++)
        {
            Side(keyboard1[i], keyboard2[i], true);
            Side(keyboard2[i], keyboard1[i], false);
        }
        // Pads has a single gamepad set, so it gets no sideways links.
        ButtonSet(views[5].gameObject.AddComponent<BindPadsView>(), "_gamepad", "Gamepad");
    }

    /// <summary>The widgets of every game setup: map, respawn, spawn rates and limits.</summary>
    private static object[] GameWidgets(Transform view)
    {
        // Eight name-and-widget pairs in layout order, laid out flat so Fill can read them in
        // pairs.
        return new object[]
        {
            "_mapSelect", Select(view, "Map"),
            "_respawnTimeSlider", Slider(view, "Respawn Time", MenuSliderSettings.ValueType.RespawnTime, 0.5f),
            "_weaponSlider", Slider(view, "Weapons", MenuSliderSettings.ValueType.Percent, 0.1f),
            "_ammoPackSlider", Slider(view, "Ammo Packs", MenuSliderSettings.ValueType.Percent, 0.1f),
            "_medkitSlider", Slider(view, "Medkits", MenuSliderSettings.ValueType.Percent, 0.1f),
            "_dropLimitSlider", Slider(view, "Crate Limit", MenuSliderSettings.ValueType.Integer, 1),
            "_timeLimitSlider", Slider(view, "Time Limit", MenuSliderSettings.ValueType.TimeLimit, 1),
            "_scoreLimitSlider", Slider(view, "Score Limit", MenuSliderSettings.ValueType.Limit, 1),
        };
    }

    /// <summary>Adds a settings view to a view and sets its widget fields (name, widget, ...), in a column from the first.</summary>
    private static Component Fill(Transform view, System.Type type, params object[] fields)
    {
        var component = view.gameObject.AddComponent(type);
        var items = new List<Selectable>();
        // Even indices are field names and odd indices are widgets; each widget is set on the new
        // component and added to the column in order. An odd count throws on the last name, every
        // widget must be a Selectable, and with no pairs items[0] throws.
        for (var i = 0; i < fields.Length; i += 2)
        {
            Build.Set(component, (string)fields[i], fields[i + 1]);
            items.Add((Selectable)fields[i + 1]);
        }
        Build.Column(items.ToArray());
        view.GetComponent<MenuView>().FirstSelected = items[0].gameObject;
        return component;
    }

    /// <summary>A bind view's group of widgets for one device: the sensitivity sliders and a button per action.</summary>
    private static Selectable[] ButtonSet(BaseBindView view, string field, string title)
    {
        var set = new BaseBindView.ButtonSet();
        var group = Build.UI(title, view.transform).transform;
        Build.Text("Title", group, title);
        var items = new List<Selectable>();
        // One widget per public field of ButtonSet: a MenuSlider field gets a multiplier slider
        // with step 0.1, and any other field gets a button with an empty Binding text. Each widget
        // is stored in the set and added to the column.
        foreach (var member in typeof(BaseBindView.ButtonSet).GetFields())
        {
            // The label turns Sensitivty into Sensitivity and puts a space before each capital
            // inside a word, so a name like MoveLeft reads Move Left.
            var label = Regex.Replace(member.Name.Replace("Sensitivty", "Sensitivity"), "\\B[A-Z]", " $0");
            var item = member.FieldType == typeof(MenuSlider) ? (Selectable)Slider(group, label, MenuSliderSettings.ValueType.Multiplier, 0.1f) : Build.UI<Button>(label + " Button", group);
            if (item is Button)
            {
                Build.Text("Binding", item.transform, "");
            }
            member.SetValue(set, item);
            items.Add(item);
        }
        Build.Set(view, field, set);
        Build.Column(items.ToArray());
        var menuView = view.GetComponent<MenuView>();
        // A view keeps its first selected object if one is already set, so on the keys view the
        // first keyboard's first widget stays selected.
        menuView.FirstSelected = menuView.FirstSelected ?? items[0].gameObject;
        // Returns the widgets in field order, which is the order Side pairs them by index.
        return items.ToArray();
    }

    private static void Side(Selectable item, Selectable neighbour, bool right)
    {
        // Navigation is a struct, so a copy is changed and then assigned back for the change to
        // take effect.
        var nav = item.navigation;
        if (right) nav.selectOnRight = neighbour; else nav.selectOnLeft = neighbour;
        item.navigation = nav;
    }

    /// <summary>A slider with its value label and arrows, left to right.</summary>
    public static MenuSlider Slider(Transform parent, string label, MenuSliderSettings.ValueType type, float step)
    {
        var slider = Build.UI<MenuSlider>(label + " Slider", parent);
        Build.Text("Label", slider.transform, label);
        // The slider's settings component gets the value text, the label type, the step and both
        // arrows; children are built as label, value text, left arrow, right arrow.
        var settings = slider.GetComponent<MenuSliderSettings>();
        settings.Label = Build.Text("Value", slider.transform, "").gameObject;
        settings.LabelType = type;
        settings.StepSize = step;
        settings.LeftArrow = Build.UI("Left Arrow", slider.transform);
        settings.RightArrow = Build.UI("Right Arrow", slider.transform);
        return slider;
    }

    /// <summary>A select with its label, current value and arrows.</summary>
    public static MenuSelect Select(Transform parent, string label)
    {
        var select = Build.UI<MenuSelect>(label + " Select", parent);
        Build.Text("Label", select.transform, label);
        // The value text goes to CurrentLabel, and the arrows are set through the private fields
        // _leftArrow and _rightArrow.
        select.CurrentLabel = Build.Text("Value", select.transform, "");
        Build.Set(select, "_leftArrow", Build.UI("Left Arrow", select.transform));
        Build.Set(select, "_rightArrow", Build.UI("Right Arrow", select.transform));
        return select;
    }

    /// <summary>The players view: a grid, and the inactive slot that each device's slot is copied from.</summary>
    private static void CreateLobby(MenuView view, GameSettingsView settings)
    {
        var grid = Build.UI<GridLayoutGroup>("Slots", view.transform);
        // The slot is an inactive template. Its labels and icons are named after their fields
        // without the leading underscore, so _readyLabel becomes readyLabel.
        var slot = Build.Inactive(Build.UI("Slot", view.transform, typeof(MenuPlayerSlot))).GetComponent<MenuPlayerSlot>();
        foreach (var label in new[] { "_bunnyTypeLabel", "_readyLabel", "_deviceLabel" })
            Build.Set(slot, label, Build.Text(label.Substring(1), slot.transform, ""));
        foreach (var icon in new[] { "_joinReadyIcon", "_previousIcon", "_nextIcon" })
            Build.Set(slot, icon, Icon(icon.Substring(1), slot.transform));
        // The lobby gets the template, the grid and the Play view's settings.
        var lobby = view.gameObject.AddComponent<MenuPlayerLobby>();
        Build.Set(lobby, "_slotTemplate", slot);
        Build.Set(lobby, "_slotGrid", grid);
        Build.Set(lobby, "_settingsView", settings);
    }

    /// <summary>The scoreboard's list, and the row prefab it fills it with.</summary>
    private static void CreateScoreboard(MenuView view)
    {
        // The row prefab has Name, Score and Deaths texts and a Victory image; the scoreboard gets
        // it along with an empty List container.
        var row = Host.Prefab(() =>
        {
            var go = Build.UI("Row", null, typeof(MenuScoreboardRow));
            var fields = go.GetComponent<MenuScoreboardRow>();
            fields.Name = Build.Text("Name", go.transform, "");
            fields.Score = Build.Text("Score", go.transform, "");
            fields.Deaths = Build.Text("Deaths", go.transform, "");
            fields.Victory = Build.UI<Image>("Victory", go.transform);
            return go;
        });
        var scoreboard = view.gameObject.AddComponent<MenuScoreboard>();
        Build.Set(scoreboard, "_list", Build.UI("List", view.transform));
        Build.Set(scoreboard, "_rowPrefab", row);
    }

    private static MenuBackground CreateBackground(Transform root)
    {
        var go = Build.UI("Menu Background", root, typeof(Animator), typeof(MenuBackground));
        // From Entry, Splash = 1 moves to FarWriggle over TransitionTime and Splash = 2 moves to
        // NoSplash at once. Near, Closeup, FarStatic and Clear are each reached, with no source
        // state given, when StateId equals their enum value.
        var controller = new AnimatorController("Entry")
            .AddTransition("Entry", "FarWriggle", "Splash", 1, TransitionTime)
            .AddTransition("Entry", "NoSplash", "Splash", 2, 0);
        foreach (var state in new[] { MenuBackground.AniState.Near, MenuBackground.AniState.Closeup, MenuBackground.AniState.FarStatic, MenuBackground.AniState.Clear })
        {
            controller.AddTransition(null, state.ToString(), "StateId", (int)state, TransitionTime);
        }
        var animator = go.GetComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        // Unscaled time keeps the animator running while Time.timeScale is 0.
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;

        var background = go.GetComponent<MenuBackground>();
        var planet = Build.UI("Planet", go.transform);
        Build.Set(background, "SkyContainer", Build.UI("Sky", go.transform));
        Build.Set(background, "PlanetContainer", planet);
        Build.Set(background, "PlanetNear", Build.UI<Image>("Planet Near", planet.transform));
        Build.Set(background, "PlanetNearFull", new Sprite { name = "Planet Near Full" });
        // The fallback background is built inactive.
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
            // Each position's config is read from the bar's _left, _middle or _right field. It
            // gets a container, a label inside a layout group, a / separator, and keyboard and
            // gamepad icons.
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
        // The widget is read from the _widget field of the object's KeyIcon component. It gets the
        // object's RectTransform as its container, plus a background, a text and four arrows.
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
        // Each view is built inactive under the root, with its title as a child text.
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
        // The click listener is added in code, and a MenuButton marks the button with the Select
        // action.
        button.onClick.AddListener(onClick);
        button.gameObject.AddComponent<MenuButton>().Action = MenuContextAction.Select;
        Build.Text("Label", button.transform, label);
        return button;
    }
}
