/*
 * Carries a game's settings and player profiles from the menu into the loaded map. Prepare stores
 * them on a fresh object kept across scene loads and starts the game through the main canvas. Load
 * opens the scene chosen by the map setting, and Begin hands the packet over once and destroys its
 * holder.
 */
using Nimbus.MapEditing;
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
			this.Players = profile.ToArray();
		}
	}

	private Params _packet;

	public static void Prepare(Params @params)
	{
		foreach (NewGame original in FindObjectsOfType<NewGame>())
		{
			Destroy(original.gameObject);
		}
		GameObject gameObject = new GameObject("New Game Parameters", typeof(NewGame));
		DontDestroyOnLoad(gameObject);
		NewGame component = gameObject.GetComponent<NewGame>();
		component._packet = @params;
		FindObjectOfType<MainCanvas>().StartGame();
	}

	public static void Load()
	{
		int index = FindObjectOfType<NewGame>()._packet.Settings.Map.Get();
		string[] maps = MapList.GetMaps();
		SceneManager.LoadScene(maps[index]);
	}

	public static Params Begin()
	{
		NewGame newGame = FindObjectOfType<NewGame>();
		if (newGame == null)
		{
			return null;
		}
		Params packet = newGame._packet;
		Destroy(newGame.gameObject);
		return packet;
	}
}
