using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GunGameMode : GameMode
{
	private class LevelDef
	{
		public readonly int Weapon;

		public readonly bool IsMelee;

		public readonly int Required;

		public string Name;

		public LevelDef(string name, int weapon, bool isMelee = false, int? required = null)
		{
			this.Weapon = weapon;
			this.Required = ((!required.HasValue) ? 2 : required.Value);
			this.Name = name;
			this.IsMelee = isMelee;
		}
	}

	public const string Id = "gungame";

	private const int KillsRequired = 2;

	private Dictionary<BasePlayerInfo, int> _playerLevel;

	private Dictionary<BasePlayerInfo, int> _playerProgress;

	private readonly GunGameMode.LevelDef[] _progression = new GunGameMode.LevelDef[]
	{
		new GunGameMode.LevelDef("Bazooka", 15, false, null),
		new GunGameMode.LevelDef("Grenade Launcher", 21, false, null),
		new GunGameMode.LevelDef("Bren", 12, false, null),
		new GunGameMode.LevelDef("M60", 11, false, null),
		new GunGameMode.LevelDef("Barret", 14, false, null),
		new GunGameMode.LevelDef("R700", 13, false, null),
		new GunGameMode.LevelDef("AK47", 10, false, null),
		new GunGameMode.LevelDef("M4", 9, false, null),
		new GunGameMode.LevelDef("MP5", 6, false, null),
		new GunGameMode.LevelDef("Uzi", 5, false, null),
		new GunGameMode.LevelDef("Pump-action Shotgun", 8, false, null),
		new GunGameMode.LevelDef("Sawed-off Shotgun", 7, false, null),
		new GunGameMode.LevelDef("Magnum", 4, false, null),
		new GunGameMode.LevelDef("Colt", 3, false, null),
		new GunGameMode.LevelDef("Glock", 2, false, null),
		new GunGameMode.LevelDef("Longsword", 17, true, null),
		new GunGameMode.LevelDef("Knife", 18, true, null),
		new GunGameMode.LevelDef("Victory", -1, false, new int?(1))
	};

	private int MaxLevel
	{
		get
		{
			return this._progression.Length - 1;
		}
	}

	public GunGameMode()
	{
	}

	public override void OnPlayerDie(BasePlayerInfo player)
	{
		this.ResetProgress(player);
		base.OnPlayerDie(player);
	}

	protected override void OnPlayerKill(BasePlayerInfo killer, BasePlayerInfo victim, HitActorEffect effect, float damage)
	{
		this.AdvanceProgress(killer);
		base.OnPlayerKill(killer, victim, effect, damage);
	}

	public override void OnPlayerSpawn(BasePlayerInfo player, Pawn pawn)
	{
		this.AwardWeapon(player, pawn);
	}

	protected override void OnStartGame()
	{
		this._playerLevel = Enumerable.ToDictionary<BasePlayerInfo, BasePlayerInfo, int>(this.Players, (BasePlayerInfo x) => x, (BasePlayerInfo x) => 0);
		this._playerProgress = Enumerable.ToDictionary<BasePlayerInfo, BasePlayerInfo, int>(this.Players, (BasePlayerInfo x) => x, (BasePlayerInfo x) => 0);
		this.CrateSpawner.DisableAllCrates();
		this.CrateSpawner.EnableCrate(CrateSpawner.StandardCrate.Ammo);
		this.CrateSpawner.EnableCrate(CrateSpawner.StandardCrate.Healing);
		base.OnStartGame();
	}

	public override void OnFinishGame()
	{
	}

	public override void UpdateHud(HUD hud, BasePlayerInfo player)
	{
		int num = this._playerProgress[player];
		int num2 = this._playerLevel[player];
		int num3 = 0;
		int weaponId = -1;
		bool isMelee = false;
		if (num2 < this.MaxLevel)
		{
			num3 = this._progression[num2 + 1].Required;
			weaponId = this._progression[num2 + 1].Weapon;
			isMelee = this._progression[num2 + 1].IsMelee;
		}
		hud.DisplayWeaponOnPickup = false;
		base.UpdateHud(hud, player);
		if (num3 > 0)
		{
			hud.SetInfo(string.Format("{0} / {1}", num, num3));
		}
		else
		{
			hud.ClearInfo();
		}
		if (weaponId != -1)
		{
			hud.SetTakenWeapon(this.CollectionManager.ActorCollection.GetWeaponIcon(weaponId), isMelee);
		}
		else
		{
			hud.ClearTaken();
		}
	}

	protected override void CheckScoreLimit(BasePlayerInfo player)
	{
	}

	private int GetWeaponFor(BasePlayerInfo player)
	{
		int num = this._playerLevel[player];
		return this._progression[num].Weapon;
	}

	private void MaybeAwardWeapon(BasePlayerInfo player)
	{
		if (player.PawnController && player.PawnController.Pawn && player.PawnController.Pawn.IsAlive)
		{
			this.AwardWeapon(player, player.PawnController.Pawn);
		}
	}

	private void AwardWeapon(BasePlayerInfo player, Pawn pawn)
	{
		int weaponId = this.GetWeaponFor(player);
		pawn.Inventory.Clear();
		GiveWeapon(pawn, weaponId);
		GiveWeapon(pawn, 22);
	}

	private void ChangeLevel(BasePlayerInfo player, int delta)
	{
		int num = this._playerLevel[player];
		this._playerLevel[player] = Mathf.Clamp(num + delta, 0, this._progression.Length - 1);
	}

	private void AdvanceProgress(BasePlayerInfo player)
	{
		int num = this._playerLevel[player];
		Dictionary<BasePlayerInfo, int> playerProgress;
		BasePlayerInfo key;
		(playerProgress = this._playerProgress)[key = player] = playerProgress[key] + 1;
		if (num < this.MaxLevel && this._playerProgress[player] >= this._progression[num + 1].Required)
		{
			this._playerProgress[player] = 0;
			this.ChangeLevel(player, 1);
			if (this._playerLevel[player] == this.MaxLevel)
			{
				BasePlayerInfo[] players = this.Players;
				for (int i = 0; i < players.Length; i++)
				{
					BasePlayerInfo basePlayerInfo = players[i];
					basePlayerInfo.Winner = false;
				}
				player.Winner = true;
				this.GameInfo.FinishGame();
			}
			else
			{
				this.MaybeAwardWeapon(player);
			}
		}
	}

	private void ResetProgress(BasePlayerInfo player)
	{
		this._playerProgress[player] = 0;
		this.MaybeAwardWeapon(player);
	}
}
