/*
 * Starts the mode with every PlayerView in the scene in shop state: setting InShop hides each
 * view's HUD and shows its shop object, or the reverse.
 */
using UnityEngine;

public class GetTheCarrotMode : GameMode
{
	public const string Id = "getcarrot";

	private bool _inShop;

	private bool InShop
	{
		get
		{
			return this._inShop;
		}
		set
		{
			this._inShop = value;
			foreach (PlayerView playerView in this.PlayerViews)
			{
				playerView.HudVisible = !this._inShop;
				playerView.Shop.SetActive(this._inShop);
			}
		}
	}

	protected override void OnStartGame()
	{
		this.PlayerViews = Object.FindObjectsOfType<PlayerView>();
		this.InShop = true;
	}
}
