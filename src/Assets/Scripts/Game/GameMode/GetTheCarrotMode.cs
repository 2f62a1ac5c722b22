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
			PlayerView[] playerViews = this.PlayerViews;
			int i = 0;
			int num = playerViews.Length;
			while (i < num)
			{
				PlayerView playerView = playerViews[i];
				playerView.HudVisible = !this._inShop;
				playerView.Shop.SetActive(this._inShop);
				i++;
			}
		}
	}

	public GetTheCarrotMode()
	{
	}

	protected override void OnStartGame()
	{
		this.PlayerViews = Object.FindObjectsOfType<PlayerView>();
		this.InShop = true;
	}
}
