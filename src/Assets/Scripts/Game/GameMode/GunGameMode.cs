/*
 * Runs a gun-game ladder: each player starts on the first weapon of a fixed progression and climbs
 * one step after enough kills, and reaching the last entry wins. Levels and kill progress live in
 * two dictionaries keyed by player and filled in OnStartGame, so every other method needs that
 * call first and a player that was in Players then. Kills feed AdvanceProgress, and deaths reset
 * progress but keep the level. Spawns and level-ups replace the pawn's inventory with the level's
 * weapon plus an extinguisher. The HUD shows kills toward the next level and that level's weapon.
 */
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
			// Null falls back to KillsRequired, so every entry but the last one needs 2 kills.
			this.Required = required ?? KillsRequired;
			this.Name = name;
			this.IsMelee = isMelee;
		}
	}

	public const string Id = "gungame";

	private const int KillsRequired = 2;

	private Dictionary<BasePlayerInfo, int> _playerLevel;

	private Dictionary<BasePlayerInfo, int> _playerProgress;

	/// <summary>
	/// The index is the level, and Required on an entry counts the kills needed to reach it from
	/// the entry before. Example: a player on Bazooka (level 0) needs Grenade Launcher's 2 kills to
	/// reach level 1, and a player on Knife needs Victory's single kill to reach the last index and
	/// win. Victory's weapon of -1 means it gives no weapon.
	/// </summary>
	private readonly LevelDef[] _progression = new LevelDef[]
	{
		new LevelDef("Bazooka", WeaponId.Bazooka),
		new LevelDef("Grenade Launcher", WeaponId.GrenadeLauncher),
		new LevelDef("Bren", WeaponId.Bren),
		new LevelDef("M60", WeaponId.M60),
		new LevelDef("Barret", WeaponId.Barrett),
		new LevelDef("R700", WeaponId.R700),
		new LevelDef("AK47", WeaponId.Ak47),
		new LevelDef("M4", WeaponId.M4),
		new LevelDef("MP5", WeaponId.Mp5),
		new LevelDef("Uzi", WeaponId.Uzi),
		new LevelDef("Pump-action Shotgun", WeaponId.PumpAction),
		new LevelDef("Sawed-off Shotgun", WeaponId.SawedOff),
		new LevelDef("Magnum", WeaponId.Magnum),
		new LevelDef("Colt", WeaponId.Colt911),
		new LevelDef("Glock", WeaponId.Glock),
		new LevelDef("Longsword", WeaponId.Longsword, true),
		new LevelDef("Knife", WeaponId.Knife, true),
		new LevelDef("Victory", -1, false, 1)
	};

	private int MaxLevel
	{
		get
		{
			return this._progression.Length - 1;
		}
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
		// Every player starts at level 0 with no progress.
		this._playerLevel = this.Players.ToDictionary(x => x, x => 0);
		this._playerProgress = this.Players.ToDictionary(x => x, x => 0);
		this.CrateSpawner.DisableAllCrates();
		this.CrateSpawner.EnableCrate(CrateSpawner.StandardCrate.Ammo);
		this.CrateSpawner.EnableCrate(CrateSpawner.StandardCrate.Healing);
		base.OnStartGame();
	}

	public override void OnFinishGame()
	{
	}

	/// <summary>
	/// Shows the next level's requirement and weapon, not the current one; at MaxLevel both are
	/// cleared because there is no next entry.
	/// </summary>
	public override void UpdateHud(HUD hud, BasePlayerInfo player)
	{
		int progress = this._playerProgress[player];
		int level = this._playerLevel[player];
		int required = 0;
		int weaponId = -1;
		bool isMelee = false;
		if (level < this.MaxLevel)
		{
			required = this._progression[level + 1].Required;
			weaponId = this._progression[level + 1].Weapon;
			isMelee = this._progression[level + 1].IsMelee;
		}
		hud.DisplayWeaponOnPickup = false;
		base.UpdateHud(hud, player);
		// When the next entry is Victory this shows "n / 1", while its weapon of -1 clears the
		// taken icon below.
		if (required > 0)
		{
			hud.SetInfo(string.Format("{0} / {1}", progress, required));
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

	/// <summary>
	/// Left empty so no score limit ends this mode; the win comes from AdvanceProgress instead.
	/// </summary>
	protected override void CheckScoreLimit(BasePlayerInfo player)
	{
	}

	private int GetWeaponFor(BasePlayerInfo player)
	{
		int level = this._playerLevel[player];
		return this._progression[level].Weapon;
	}

	private void MaybeAwardWeapon(BasePlayerInfo player)
	{
		// The pawn may be missing or dead, as it is around a death; in that case the weapon is
		// handed out later by OnPlayerSpawn.
		if (player.PawnController && player.PawnController.Pawn && player.PawnController.Pawn.IsAlive)
		{
			this.AwardWeapon(player, player.PawnController.Pawn);
		}
	}

	private void AwardWeapon(BasePlayerInfo player, Pawn pawn)
	{
		int weaponId = this.GetWeaponFor(player);
		// The inventory is cleared first so weapons from earlier levels don't remain.
		pawn.Inventory.Clear();
		GiveWeapon(pawn, weaponId);
		GiveWeapon(pawn, WeaponId.Extinguisher);
	}

	private void ChangeLevel(BasePlayerInfo player, int delta)
	{
		int level = this._playerLevel[player];
		// Clamped to the valid range 0 to MaxLevel.
		this._playerLevel[player] = Mathf.Clamp(level + delta, 0, this._progression.Length - 1);
	}

	private void AdvanceProgress(BasePlayerInfo player)
	{
		int level = this._playerLevel[player];
		this._playerProgress[player]++;
		// Progress counts toward the next entry and resets to 0 on each level-up, so extra kills
		// don't carry over. Example: at level 16 (Knife), one kill meets Victory's 1, the level
		// becomes 17, which is MaxLevel, and the game finishes.
		if (level < this.MaxLevel && this._playerProgress[player] >= this._progression[level + 1].Required)
		{
			this._playerProgress[player] = 0;
			this.ChangeLevel(player, 1);
			if (this._playerLevel[player] == this.MaxLevel)
			{
				// Winner is cleared on all players before it is set on the killer, so only one
				// player is marked.
				foreach (BasePlayerInfo other in this.Players)
				{
					other.Winner = false;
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
		// The level is kept; only the kills toward the next level are lost.
		this._playerProgress[player] = 0;
		this.MaybeAwardWeapon(player);
	}
}
