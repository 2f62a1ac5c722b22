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
		string[] array = (from x in GameModeRegistry.GetAllVisible()
		select x.Name).ToArray<string>();
		string[] maps = Nimbus.MapEditing.MapList.GetMaps();
		int num = array.Length - 1;
		int num2 = Nimbus.MapEditing.MapList.GetMaps().Length - 1;
		this.GameMode = this.Registry.Int("Game.Mode", 0, 0, num);
		this.Map = this.Registry.Int("Game.Map", 0, 0, num2);
		this.PlayerRespawnTime = this.Registry.Float("Game.Respawn", 2f, 0f, 10f);
		this.GameMode.Choices = array;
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
		foreach (BaseSetting current in this.Registry)
		{
			current.Load();
		}
	}

	public virtual GameSettings Clone()
	{
		GameSettings gameSettings = this.CreateSelf();
		foreach (BaseSetting current in this.Registry)
		{
			gameSettings.Registry[current.Name].RawSet(current.RawGet());
		}
		return gameSettings;
	}

	protected virtual GameSettings CreateSelf()
	{
		return new GameSettings();
	}
}
