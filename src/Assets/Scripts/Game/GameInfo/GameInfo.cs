/*
 * Sets up a match when the scene loads. Awake reads the NewGame parameters and attaches the chosen
 * GameMode component. It then builds the PlayerInfo objects: taken from the scene in cinematic
 * mode, one per usable input device when there are no parameters, otherwise from the given
 * profiles. It fixes bunny types that are out of range and hands the players to SpawnManager.
 * Start sets up the stage, one split-screen view and HUD per player, and then the mode. FinishGame
 * stops coroutines, ends and removes the mode, and shows the end screen or falls back to scene 0.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// The controller class for all players in the game,
/// which splits up each local player and gives them their own special camera.
/// </summary>
public class GameInfo : Singleton<GameInfo>
{
    private StageManager _stageManager;
    private SpawnManager _spawnManager;
    
    public GameMode CurrentMode { get; private set; }

    public SplitScreen SplitScreen { get; private set; }

    private PlayerInfo[] _players;
    private CollectionManager _collectionManager;
    private GameSettings _settings;

    [SerializeField]
    private string _debugGameMode = DeathmatchMode.Id;

    private void Awake()
    {
        _stageManager = Singleton<StageManager>.Find();
        _spawnManager = Singleton<SpawnManager>.Find();
        
        SplitScreen = GetComponent<SplitScreen>();

        _collectionManager = Singleton<CollectionManager>.Find();

        // A null result sends setup down the debug path below.
        var gameParams = NewGame.Begin();

        var cinematicMode = SetUpGameMode(gameParams);

        if (cinematicMode)
        {
            // Cinematic mode uses the PlayerInfo objects already in the scene. _settings stays
            // null and CurrentMode is not set.
            _players = FindObjectsOfType<PlayerInfo>();
        }
        else if (gameParams == null)
        {
            _settings = new GameSettings();
            SetUpDebugPlayers();
        }
        else
        {
            _settings = gameParams.Settings;
            // Only this path pushes game settings into the crate spawner; the debug path leaves
            // its inspector values.
            Singleton<CrateSpawner>.Find().UpdateSettings(gameParams.Settings);
            SetUpPlayers(gameParams);
        }

        var bunnyCount = _collectionManager.ActorCollection.Count<Bunny>();

        foreach (var info in _players)
        {
            // An invalid bunny index is reset to 0 with a warning. For example, with 4 bunny
            // prefabs, type 4 becomes 0.
            if (info.BunnyType < 0 || info.BunnyType >= bunnyCount)
            {
                Debug.LogWarningFormat(info, "Player's BunnyType is out of range: {0} (max {1})",
                    info.BunnyType, bunnyCount);

                info.BunnyType = 0;
            }

            (info.PawnController as PlayerPawnController)?.Initialize();
        }

        // Players are handed over only after every bunny type is valid and each controller is
        // initialized.
        _spawnManager.Initialize(_players);
    }

    private void CreatePlayer(int slot, PlayerProfile profile)
    {
        var name = string.Format("Player {0}", slot + 1);
        var obj = new GameObject(name, typeof(PlayerPawnController), typeof(PlayerInfo));
        var info = obj.GetComponent<PlayerInfo>();
        info.BunnyType = profile.BunnyType;
        ((PlayerPawnController)info.PawnController).Profile = profile;

        // Callers size _players before calling this, so slot is always a valid index.
        _players[slot] = info;
    }

    private bool SetUpGameMode(NewGame.Params @params)
    {
        // choose mode
        GameModeMeta mode;
        string modeStr;
        // An override string takes priority over the numeric mode index. With null parameters the
        // debug id is used.
        if (@params == null || !string.IsNullOrEmpty(@params.Settings.GameModeOverride))
        {
            modeStr = @params == null ? _debugGameMode : @params.Settings.GameModeOverride;
            mode = GameModeRegistry.Get(modeStr);
        }
        else
        {
            var modeIndex = @params.Settings.GameMode.Get();
            // The index counts only visible modes, in the order they were registered.
            mode = GameModeRegistry.GetVisible(modeIndex);
            modeStr = modeIndex.ToString();
        }

        if (mode == null)
        {
            Debug.LogWarningFormat("Invalid game mode: {0} ({1}), assuming deathmatch", modeStr,
                @params == null ? "from _debugGameMode" : "from NewGame.Params");

            // Any unknown id or index falls back to deathmatch.
            mode = GameModeRegistry.Get(DeathmatchMode.Id);
        }

        Debug.LogFormat("Starting game mode: {0} (id {1})", mode.Name, mode.Id);

        // cinematic mode: our job is done
        if (mode == GameModeRegistry.Cinematic)
        {
            // No component is added, so CurrentMode stays null and Start skips mode setup.
            return true;
        }

        var modeClass = mode.Class;
        gameObject.AddComponent(modeClass);
        // Looks the component up again by type to get a typed reference to the one just added.
        CurrentMode = (GameMode) GetComponent(modeClass);

        return false;
    }

    private void SetUpDebugPlayers()
    {
        var inputBroker = InputBroker.Find();

        // use all available keyboards/joysticks
        var devices = inputBroker.Devices
            .Where(p => p.Value.IsUsable)
            .ToArray();

        // One player per usable device; with no usable devices the game has no players.
        _players = new PlayerInfo[devices.Length];

        for (int i = 0; i < _players.Length; i++)
        {
            var profile = new PlayerProfile(devices[i].Key, devices[i].Value)
            {
                BunnyType = MathExt.Mod(i, (int) _collectionManager.ActorCollection.BunnyPrefabCount)
            };

            CreatePlayer(i, profile);
        }
    }

    private void SetUpPlayers(NewGame.Params @params)
    {
        _players = new PlayerInfo[@params.Players.Length];

        for (int i = 0; i < @params.Players.Length; i++)
        {
            var profile = @params.Players[i];

            CreatePlayer(i, profile);
        }
    }

    private void InitializePlayerViews()
    {
        var playerViews = new PlayerView[_players.Length];

        // the first PlayerView comes "out of the box"
        var view0 = FindObjectOfType<PlayerView>();
        // The scene's existing view becomes player 0's view, and the template for the others.
        playerViews[0] = view0;

        // the remaining PlayerViews must be created
        for (int i = 1; i < _players.Length; i++)
        {
            playerViews[i] = Instantiate(view0.gameObject).GetComponent<PlayerView>();
            // Clones keep the template's name instead of Unity's "(Clone)" suffix.
            playerViews[i].name = view0.name;
        }

        // Cameras are passed in player order, matching playerViews[i] to _players[i].
        SplitScreen.Initialize(playerViews.Select(v => v.SplitCamera).ToArray());

        // HUDs must be created at runtime due to the varying number of players
        for (int i = 0; i < _players.Length; i++)
        {
            var player = _players[i];
            var view = playerViews[i];

            var name = string.Format("Player {0}", i + 1);

            // Player i gets view i and index i.
            player.Initialize(this, name, i, view);

            // this is called last because the HUD needs to know both
            // players and their camera settings at once to position
            // the indicators, fill the information, etc.
            view.Hud.InitializeIndicators(_players.Where(p => p != player)
                .ToArray());
        }
    }

    private void Start()
    {
        // The stage is initialized before the views and the mode that rely on it.
        _stageManager.Initialize();

        InitializePlayerViews();

        // Null in cinematic mode, which has no GameMode component.
        if (CurrentMode)
        {
            CurrentMode.Initialize(_players, _settings);
        }
    }
   
    public void FinishGame()
    {
        StopAllCoroutines();
        // Stops pending respawn and spawn coroutines in both objects before the game is wound up.
        CurrentMode.StopAllCoroutines();
        // Winners are settled here, while the mode is still alive; Destroy only takes effect at
        // the end of the frame.
        CurrentMode.OnFinishGame();
        Destroy(CurrentMode);

        var canvas = Singleton<MainCanvas>.Find();

        if (canvas)
        {
            canvas.FinishGame();
        }
        else
        {
            Debug.LogError("MainCanvas not set in a game scene");
            
            // Loads the first scene in the build settings when no end-screen canvas is available.
            Application.LoadLevel(0);
        }
    }
}
