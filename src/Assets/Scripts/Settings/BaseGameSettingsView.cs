/*
 * Binds the map and match rule controls shared by game setup screens to a fresh GameSettings.
 * Register creates the settings through the overridable CreateSettings, loads them, and then links
 * eight controls. It runs on each enable, so Settings is replaced each time the view opens.
 * Subclasses call base.Register first and then bind their own extra controls.
 */
using Beatbox.SettingModule;
using UnityEngine;

/// <summary>
/// Common game setup details.
/// </summary>
public abstract class BaseGameSettingsView : BaseSettingsView
{
  [SerializeField] private MenuSelect _mapSelect;
  [SerializeField] private MenuSlider _respawnTimeSlider;
  [SerializeField] private MenuSlider _weaponSlider;
  [SerializeField] private MenuSlider _ammoPackSlider;
  [SerializeField] private MenuSlider _medkitSlider;
  [SerializeField] private MenuSlider _dropLimitSlider;
  [SerializeField] private MenuSlider _timeLimitSlider;
  [SerializeField] private MenuSlider _scoreLimitSlider;

  public GameSettings Settings { get; private set; }

  protected override void Register()
  {
    Settings = CreateSettings();
    Settings.Load();

    Utils.Register(_mapSelect, Settings.Map);
    Utils.Register(_respawnTimeSlider, Settings.PlayerRespawnTime);
    Utils.Register(_weaponSlider, Settings.WeaponSpawnSpeed);
    Utils.Register(_ammoPackSlider, Settings.AmmoSpawnSpeed);
    Utils.Register(_medkitSlider, Settings.HealingSpawnSpeed);
    Utils.Register(_dropLimitSlider, Settings.MaxCrates);
    Utils.Register(_timeLimitSlider, Settings.TimeLimit);
    Utils.Register(_scoreLimitSlider, Settings.ScoreLimit);
  }

  /// <summary>
  /// Overridden when a subclass needs a derived settings type.
  /// </summary>
  protected virtual GameSettings CreateSettings()
  {
    return new GameSettings();
  }
}
