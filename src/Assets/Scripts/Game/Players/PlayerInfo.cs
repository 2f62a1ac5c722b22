/*
 * Human player that forwards spawn, pickup, death and hide events to its PlayerView before the
 * base handling runs, so the view reacts first.
 */
using UnityEngine;

public class PlayerInfo : BasePlayerInfo
{
	public PlayerView PlayerView { get; private set; }

	public void Initialize(GameInfo gameInfo, string playerName, int playerNumber, PlayerView playerView)
	{
		// The base Initialize runs first, so the view is set up with a player that already has its
		// name and number.
		this.Initialize(gameInfo, playerName, playerNumber);
		this.PlayerView = playerView;
		this.PlayerView.Initialize(this, this.PawnController);
	}

	public override void OnSpawn(Pawn pawn)
	{
		this.PlayerView.OnSpawn(pawn);
		base.OnSpawn(pawn);
	}

	public override void OnTake(Weapon weapon)
	{
		this.PlayerView.OnTake(weapon);
		base.OnTake(weapon);
	}

	public override void OnDie()
	{
		this.PlayerView.OnDie();
		base.OnDie();
	}

	public override void OnHide()
	{
		this.PlayerView.OnHide();
		base.OnHide();
	}
}
