/*
 * Fills the match with bots for training. Human players keep their order and get the configured
 * bunny type, then the configured number of AI players are created from a prefab and added after
 * them. Human spawns go through the base mode, while each bot spawns with one random allowed
 * weapon and starts its rage behaviour.
 */
using Nimbus.MapEditing;
using System;
using System.Linq;
using UnityEngine;

public class TrainingMode : GameMode
{
	public const string Id = "training";

	private RandomAIPlayer[] _ai;

	private readonly int[] _aiBannedWeapons = new int[]
	{
		WeaponId.Extinguisher,
		WeaponId.GravityGun
	};

	private TrainingSettings TrainingSettings
	{
		get
		{
			// The cast requires Settings to be a TrainingSettings.
			return (TrainingSettings)this.Settings;
		}
	}

	protected override void SetUpPlayers(BasePlayerInfo[] humanPlayers)
	{
		int botCount = this.TrainingSettings.BotCount.Get();
		int bunnyCount = this.CollectionManager.ActorCollection.Count<Bunny>();
		BasePlayerInfo[] players = new BasePlayerInfo[humanPlayers.Length + botCount];
		humanPlayers.CopyTo(players, 0);
		this._ai = new RandomAIPlayer[botCount];
		for (int i = 0; i < humanPlayers.Length; i++)
		{
			players[i].BunnyType = this.TrainingSettings.BunnyType.Get();
		}
		for (int j = 0; j < botCount; j++)
		{
			// Bot player numbers continue after the humans; with 2 humans the bots get 2, 3 and
			// onward.
			int playerNumber = humanPlayers.Length + j;
			string playerName = "AI " + (j + 1);
			RandomAIPlayer randomAIPlayer = Instantiate(this.TrainingSettings.AIPrefab);
			players[playerNumber] = randomAIPlayer.gameObject.AddComponent<AIPlayerInfo>();
			// Bots cycle through the bunny types; with 3 types, four bots get 0, 1, 2 and 0.
			players[playerNumber].BunnyType = j % bunnyCount;
			players[playerNumber].Initialize(this.GameInfo, playerName, playerNumber);
			this._ai[j] = randomAIPlayer.GetComponent<RandomAIPlayer>();
		}
		this.Players = players;
	}

	public override void OnPlayerSpawn(BasePlayerInfo player, Pawn pawn)
	{
		if (player is PlayerInfo)
		{
			base.OnPlayerSpawn(player, pawn);
		}
		else
		{
			GiveWeapon(pawn, this.PickAIWeapon());
			player.GetComponent<RandomAIPlayer>().StartRage();
		}
	}

	private int PickAIWeapon()
	{
		ActorCollection actorCollection = this.CollectionManager.ActorCollection;
		int weaponCount = actorCollection.Count<Weapon>();
		int weaponId;
		do
		{
			// The integer Range excludes its upper bound, so ids run from 0 to weaponCount - 1.
			// Banned ids are rerolled, so the loop ends only once it draws an id that isn't
			// banned.
			weaponId = UnityEngine.Random.Range(0, weaponCount);
		}
		while (this._aiBannedWeapons.Contains(weaponId));
		return weaponId;
	}
}
