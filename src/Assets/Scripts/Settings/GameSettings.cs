/*
 * Defines the match settings in one registry. The mode and map ranges are sized to the visible
 * modes and the available maps, and their names serve as the choices. Clone builds a fresh
 * instance through CreateSelf and copies each raw value by setting name, so a subclass that adds
 * settings overrides CreateSelf to keep them in the copy.
 */
using System.Linq;

public class GameSettings
{
	protected readonly SettingRegistry Registry;

	public readonly IntSetting GameMode;

	public readonly IntSetting Map;

	public readonly FloatSetting PlayerRespawnTime;

	public readonly FloatSetting WeaponSpawnSpeed;

	public readonly FloatSetting AmmoSpawnSpeed;

	public readonly FloatSetting HealingSpawnSpeed;

	public readonly IntSetting MaxCrates;

	public readonly IntSetting TimeLimit;

	public readonly IntSetting ScoreLimit;

	public string GameModeOverride;

	public GameSettings()
	{
		this.Registry = new SettingRegistry(true, null);
		string[] modes = GameModeRegistry.GetAllVisible().Select(x => x.Name).ToArray();
		string[] maps = Nimbus.MapEditing.MapList.GetMaps();
		// Ranges end at count - 1; with 3 maps the allowed indices are 0 to 2, and NewGame.Load
		// uses that index to pick the scene.
		this.GameMode = this.Registry.Int("Game.Mode", 0, 0, modes.Length - 1);
		this.Map = this.Registry.Int("Game.Map", 0, 0, maps.Length - 1);
		this.PlayerRespawnTime = this.Registry.Float("Game.Respawn", 2f, 0f, 10f);
		this.GameMode.Choices = modes;
		this.Map.Choices = maps;
		this.WeaponSpawnSpeed = this.Registry.Float("Game.WeaponSpawn", 0.6f, 0f, 1f);
		this.AmmoSpawnSpeed = this.Registry.Float("Game.AmmoSpawn", 0.1f, 0f, 1f);
		this.HealingSpawnSpeed = this.Registry.Float("Game.HealthSpawn", 0.3f, 0f, 1f);
		this.MaxCrates = this.Registry.Int("Game.MaxCrates", 10, 0, 20);
		this.TimeLimit = this.Registry.Int("Game.TimeLimit", 15, 0, 60);
		this.ScoreLimit = this.Registry.Int("Game.ScoreLimit", 0, 0, 100);
	}

	public void Load()
	{
		foreach (BaseSetting setting in this.Registry)
		{
			setting.Load();
		}
	}

	public virtual GameSettings Clone()
	{
		GameSettings gameSettings = this.CreateSelf();
		foreach (BaseSetting setting in this.Registry)
		{
			// The lookup is by name, so the new instance's registry must hold every name this one
			// has.
			gameSettings.Registry[setting.Name].RawSet(setting.RawGet());
		}
		return gameSettings;
	}

	protected virtual GameSettings CreateSelf()
	{
		return new GameSettings();
	}
}
