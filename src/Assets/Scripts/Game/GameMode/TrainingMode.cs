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
		22,
		16
	};

	private TrainingSettings TrainingSettings
	{
		get
		{
			return (TrainingSettings)this.Settings;
		}
	}

	public TrainingMode()
	{
	}

	protected override void SetUpPlayers(BasePlayerInfo[] humanPlayers)
	{
		int num = this.TrainingSettings.BotCount.Get();
		int num2 = this.CollectionManager.ActorCollection.Count<Bunny>();
		BasePlayerInfo[] array = new BasePlayerInfo[humanPlayers.Length + num];
		humanPlayers.CopyTo(array, 0);
		this._ai = new RandomAIPlayer[num];
		for (int i = 0; i < humanPlayers.Length; i++)
		{
			array[i].BunnyType = this.TrainingSettings.BunnyType.Get();
		}
		for (int j = 0; j < num; j++)
		{
			int num3 = humanPlayers.Length + j;
			string playerName = "AI " + (j + 1);
			RandomAIPlayer randomAIPlayer = UnityEngine.Object.Instantiate<RandomAIPlayer>(this.TrainingSettings.AIPrefab);
			array[num3] = randomAIPlayer.gameObject.AddComponent<AIPlayerInfo>();
			array[num3].BunnyType = j % num2;
			array[num3].Initialize(this.GameInfo, playerName, num3);
			this._ai[j] = randomAIPlayer.GetComponent<RandomAIPlayer>();
		}
		this.Players = array;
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
		int num = actorCollection.Count<Weapon>();
		int num2;
		do
		{
			num2 = UnityEngine.Random.Range(0, num);
		}
		while (this._aiBannedWeapons.Contains(num2));
		return num2;
	}
}
