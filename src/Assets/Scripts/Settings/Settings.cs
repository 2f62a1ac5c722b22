/*
 * Builds the registered settings in Awake, loads their stored values, applies the video ones to
 * the screen and quality settings, and tells every subscriber once. Each later change comes back
 * through OnSettingChanged. That method reapplies the video settings only when a video setting
 * changed, then broadcasts the change. The subscriber list and the default binding tables are
 * static, so callbacks can register and tables can be looked up before Awake has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's settings: audio, video and the input bindings, kept across runs.
/// Subscribers hear every change, and once when they subscribe.
/// </summary>
public class Settings : Singleton<Settings>, BaseSetting.IChangeHandler
{
    /// <summary>
    /// Each callback gets the changed setting, or null for the full broadcast at the end of Awake.
    /// </summary>
    private static readonly List<Action<Settings, BaseSetting>> Subscribers = new List<Action<Settings, BaseSetting>>();
    /// <summary>
    /// Fallback tables keyed by the keyboard's Id, or 0 for every other device; each is built on
    /// first request and reused after that.
    /// </summary>
    private static readonly Dictionary<int, BindingTable> Defaults = new Dictionary<int, BindingTable>();

    private SettingRegistry _registry;

    public FloatSetting MusicVolume { get; private set; }
    public FloatSetting EffectsVolume { get; private set; }
    public FloatSetting HudSize { get; private set; }
    public IntSetting Resolution { get; private set; }
    public IntSetting Quality { get; private set; }
    public BoolSetting FullScreen { get; private set; }
    public BoolSetting VSync { get; private set; }
    public BoolSetting Blood { get; private set; }
    public BindingTableSetting Keyboard1 { get; private set; }
    public BindingTableSetting Keyboard2 { get; private set; }
    public BindingTableSetting Gamepad { get; private set; }

    private void Awake()
    {
        var resolutions = Screen.resolutions;
        // FindIndex gives -1 when the current screen size is not in the list, and the Max below
        // then falls back to index 0.
        var current = Array.FindIndex(resolutions, r => r.width == Screen.width && r.height == Screen.height);

        // Persistent, so each Set saves to PlayerPrefs before this component hears of it through
        // OnSettingChanged.
        _registry = new SettingRegistry(true, this);
        MusicVolume = _registry.Float("Audio.Music", 0.8f, 0, 1);
        EffectsVolume = _registry.Float("Audio.Effects", 1, 0, 1);
        HudSize = _registry.Float("Video.HudSize", 1, 0.5f, 1.5f);
        Resolution = _registry.Int("Video.Resolution", Mathf.Max(0, current), 0, resolutions.Length - 1);
        // One label per index of Screen.resolutions, such as "1920 x 1080", matching the setting's
        // range of 0 to Length-1.
        Resolution.Choices = resolutions.Select(r => string.Format("{0} x {1}", r.width, r.height)).ToArray();
        Quality = _registry.Int("Video.Quality", QualitySettings.GetQualityLevel(), 0, QualitySettings.names.Length - 1);
        Quality.Choices = QualitySettings.names;
        FullScreen = _registry.Bool("Video.FullScreen", Screen.fullScreen);
        VSync = _registry.Bool("Video.VSync", QualitySettings.vSyncCount > 0);
        Blood = _registry.Bool("Video.Blood", true);
        Keyboard1 = _registry.Add(new BindingTableSetting("Input.Keyboard1", BindingTable.Keyboard1));
        Keyboard2 = _registry.Add(new BindingTableSetting("Input.Keyboard2", BindingTable.Keyboard2));
        Gamepad = _registry.Add(new BindingTableSetting("Input.Gamepad", BindingTable.Gamepad));

        // Load runs after every setting is registered and does not notify, so the stored values
        // are applied and broadcast once below.
        foreach (var setting in _registry)
        {
            setting.Load();
        }

        ApplyVideo();
        Broadcast(null);
    }

    public static void Subscribe(Action<Settings, BaseSetting> callback)
    {
        Subscribers.Add(callback);
        // A callback added before Awake, while the registry is still null, skips this call and
        // gets the Broadcast(null) that Awake makes instead.
        var settings = Find();
        if (settings && settings._registry != null)
        {
            callback(settings, null);
        }
    }

    /// <summary>The bindings of a device: a keyboard's own table, or the gamepads' one.</summary>
    public static BindingTable GetBindingTable(DeviceId id, Settings settings = null)
    {
        if (!settings)
        {
            settings = Find();
        }
        if (settings && settings._registry != null)
        {
            // Any device other than the two keyboards uses the single gamepad table.
            var setting = id == DeviceId.Keyboard1 ? settings.Keyboard1 : id == DeviceId.Keyboard2 ? settings.Keyboard2 : settings.Gamepad;
            return setting.Get();
        }

        // Without a ready Settings instance, every device that is not a keyboard shares the entry
        // under key 0.
        var key = id == DeviceId.Keyboard1 || id == DeviceId.Keyboard2 ? id.Id : 0;
        BindingTable table;
        if (!Defaults.TryGetValue(key, out table))
        {
            table = id == DeviceId.Keyboard1 ? BindingTable.Keyboard1() : id == DeviceId.Keyboard2 ? BindingTable.Keyboard2() : BindingTable.Gamepad();
            Defaults[key] = table;
        }
        return table;
    }

    public void OnSettingChanged(BaseSetting setting)
    {
        // Only these four change the screen; volumes, HUD size, blood and bindings are only
        // broadcast.
        if (setting == Resolution || setting == Quality || setting == FullScreen || setting == VSync)
        {
            ApplyVideo();
        }
        Broadcast(setting);
    }

    private void ApplyVideo()
    {
        // Resolution holds an index into Screen.resolutions, kept in bounds by the setting's
        // range.
        var resolution = Screen.resolutions[Resolution.Get()];
        Screen.SetResolution(resolution.width, resolution.height, FullScreen.Get());
        QualitySettings.SetQualityLevel(Quality.Get());
        QualitySettings.vSyncCount = VSync.Get() ? 1 : 0;
    }

    private void Broadcast(BaseSetting changed)
    {
        // Nobody unsubscribes: the callbacks of destroyed objects are dropped.
        Subscribers.RemoveAll(callback => callback.Target is UnityEngine.Object && !(UnityEngine.Object) callback.Target);
        // The loop runs over a copy, so a callback that subscribes during the broadcast does not
        // change the list being enumerated.
        foreach (var callback in Subscribers.ToArray())
        {
            callback(this, changed);
        }
    }
}
