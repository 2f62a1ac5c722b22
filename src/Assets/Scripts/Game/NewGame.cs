using Nimbus.MapEditing;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NewGame : MonoBehaviour
{
	public class Params
	{
		public GameSettings Settings { get; private set; }

		public PlayerProfile[] Players { get; private set; }

		public Params(GameSettings settings, params PlayerProfile[] profile)
		{
			this.Settings = settings.Clone();
			this.Players = profile.ToArray<PlayerProfile>();
		}
	}

	private NewGame.Params _packet;

	public static void Prepare(NewGame.Params @params)
	{
		NewGame[] array = UnityEngine.Object.FindObjectsOfType<NewGame>();
		for (int i = 0; i < array.Length; i++)
		{
			NewGame original = array[i];
			UnityEngine.Object.Destroy(original.gameObject);
		}
		GameObject gameObject = new GameObject("New Game Parameters", new Type[]
		{
			typeof(NewGame)
		});
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		NewGame component = gameObject.GetComponent<NewGame>();
		component._packet = @params;
		UnityEngine.Object.FindObjectOfType<MainCanvas>().StartGame();
	}

	public static void Load()
	{
		int index = UnityEngine.Object.FindObjectOfType<NewGame>()._packet.Settings.Map.Get();
		string[] maps = MapList.GetMaps();
		string text = maps[index];
		SceneManager.LoadScene(text);
	}

	public static NewGame.Params Begin()
	{
		NewGame newGame = UnityEngine.Object.FindObjectOfType<NewGame>();
		if (newGame == null)
		{
			return null;
		}
		NewGame.Params packet = newGame._packet;
		UnityEngine.Object.Destroy(newGame.gameObject);
		return packet;
	}
}
