/*
 * Holds a player's identity, score and pawn link, and forwards gameplay events from the pawn to
 * the current game mode. Awake links it to the PawnController on the same object; Initialize must
 * then supply the GameInfo before CreatePawn or any event handler runs. Kills are counted here:
 * scoring adds one per kill, while each self-inflicted death (leaving bounds, drowning, crushing
 * or an own hit) takes one away, so KillCount can go below zero.
 */
using System;
using UnityEngine;

public abstract class BasePlayerInfo : MonoBehaviour
{
	public int BunnyType;

	/// <summary>
	/// Kept out of Unity serialization; game modes set it when a match ends.
	/// </summary>
	[NonSerialized]
	public bool Winner;

	protected GameInfo GameInfo;

	protected CollectionManager CollectionManager;

	public int PlayerNumber { get; protected set; }

	public int DeathCount { get; protected set; }

	public int KillCount { get; protected set; }

	public PawnController PawnController { get; protected set; }

	private void Awake()
	{
		this.name = "Unnamed Player";
		this.PawnController = this.GetComponent<PawnController>();
		this.PawnController.PlayerInfo = this;
		this.CollectionManager = Singleton<CollectionManager>.Find();
	}

	public void Initialize(GameInfo gameInfo, string playerName, int playerNumber)
	{
		this.GameInfo = gameInfo;
		this.name = playerName;
		this.PlayerNumber = playerNumber;
	}

	public virtual Pawn CreatePawn()
	{
		Bunny pawn = this.CollectionManager.ActorCollection.Create<Bunny>(this.BunnyType);
		pawn.transform.parent = this.GameInfo.transform;
		pawn.name = this.name + " Pawn";
		// Each new pawn faces left or right with even odds.
		pawn.Direction = ((UnityEngine.Random.value <= 0.5f) ? -1 : 1);
		this.PawnController.Pawn = pawn;
		return pawn;
	}

	public virtual void OnSpawn(Pawn pawn)
	{
		this.GameInfo.CurrentMode.OnPlayerSpawn(this, pawn);
		// Runs after the mode's spawn hook, so the weapon the mode just gave is the one equipped.
		pawn.Inventory.EquipLastAdded();
	}

	public virtual void OnTake(Weapon weapon)
	{
	}

	public virtual void OnScore(int kills)
	{
		this.KillCount += kills;
		Bunny bunny = this.PawnController.Pawn as Bunny;
		if (bunny)
		{
			bunny.BunnyVoice.PlayTaunt(bunny.Diving);
		}
	}

	public virtual void OnDie()
	{
		this.DeathCount++;
		this.GameInfo.CurrentMode.OnPlayerDie(this);
	}

	public virtual void OnOutsideBoundsKill()
	{
		this.KillCount--;
		this.GameInfo.CurrentMode.OnOutsideBoundsKill(this);
	}

	public virtual void OnDrowned(DrownEffect drownEffect, float damage)
	{
		this.KillCount--;
		this.GameInfo.CurrentMode.OnDrowned(drownEffect, damage);
	}

	public virtual void OnTerminalCrush(PhysicActor otherActor, Vector2 collisionPoint, float damage)
	{
		this.KillCount--;
		this.GameInfo.CurrentMode.OnTerminalCrush(this, otherActor, collisionPoint, damage);
	}

	public virtual void OnTerminalHit(HitActorEffect hitActorEffect, float damage)
	{
		// An own hit costs a point, another player's hit scores one for that player through
		// OnScore, and a hit with no player changes no count.
		if (hitActorEffect.Player == this)
		{
			this.KillCount--;
		}
		else if (hitActorEffect.Player != null)
		{
			hitActorEffect.Player.OnScore(1);
		}
		this.GameInfo.CurrentMode.OnTerminalHit(this, hitActorEffect, damage);
	}

	public virtual void OnHide()
	{
		this.PawnController.Pawn = null;
	}
}
