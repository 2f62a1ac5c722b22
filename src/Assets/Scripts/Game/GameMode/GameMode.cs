/*
 * Base rules for a match. GameInfo calls Initialize once the component exists; it caches scene
 * singletons, stores players and settings, then runs OnStartGame. After the respawn delay, that
 * spawns all players together and starts crate spawning. Update adds up GameTime and ends the game
 * at the time limit. Hits reported to OnTerminalHit go to the suicide or kill hooks, and the
 * default kill hook ends the game at the score limit. Each death schedules a respawn, and spawned
 * pawns are given an extinguisher and a pickaxe. Subclasses change the rules by overriding the
 * virtual hooks.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base class for the game modes.
/// Child classes should define game mode rules and logic.
/// </summary>
public abstract class GameMode : MonoBehaviour
{
    protected GameInfo GameInfo;
    protected StageManager StageManager;
    protected SpawnManager SpawnManager;
    protected CrateSpawner CrateSpawner;
    protected CollectionManager CollectionManager;
    protected GameSettings Settings;
    protected SplitScreen SplitScreen;

    protected BasePlayerInfo[] Players;
    protected PlayerView[] PlayerViews;

    /// <summary>
    /// Seconds counted by Update. The Settings null checks keep the limit checks inactive until
    /// Initialize has stored settings.
    /// </summary>
    protected float GameTime;
    
    public void Initialize(BasePlayerInfo[] humanPlayers, GameSettings settings)
    {
        GameInfo = Singleton<GameInfo>.Find();
        StageManager = Singleton<StageManager>.Find();
        SpawnManager = Singleton<SpawnManager>.Find();
        CrateSpawner = Singleton<CrateSpawner>.Find();
        CollectionManager = Singleton<CollectionManager>.Find();
        Settings = settings;
        SplitScreen = GameInfo.SplitScreen;

        // Holds every PlayerView in the scene; FindObjectsOfType guarantees no order.
        PlayerViews = FindObjectsOfType<PlayerView>();
        
        SetUpPlayers(humanPlayers);
        OnStartGame();
    }

    protected virtual void SetUpPlayers(BasePlayerInfo[] humanPlayers)
    {
        Players = humanPlayers;
    }

    protected virtual void OnStartGame()
    {
        StartCoroutine(Spawn(Players, Settings.PlayerRespawnTime.Get()));
        CrateSpawner.StartSpawningCrates();
    }

    public virtual void OnFinishGame()
    {
        // Players must not be empty, since Max throws on an empty sequence. Everyone tied for the
        // top kill count is marked a winner.
        var maxKills = Players.Max(x => x.KillCount);
        foreach (var player in Players)
            player.Winner = player.KillCount == maxKills;

        // If everyone is tied there is no winner. For example, scores 2-2 give none, and 3-2-3
        // give two winners.
        if (Players.All(x => x.Winner))
        {
            foreach (var player in Players)
                player.Winner = false;
        }
    }

    public virtual void OnPlayerSpawn(BasePlayerInfo player, Pawn pawn)
    {
        GiveWeapon(pawn, WeaponId.Extinguisher);
        // The pickaxe is added after the extinguisher.
        GiveWeapon(pawn, WeaponId.Pickaxe);    // default weapon
    }

    public virtual void OnPlayerDie(BasePlayerInfo player)
    {
        StartCoroutine(Spawn(player, Settings.PlayerRespawnTime.Get()));
    }

    protected virtual IEnumerator Spawn(BasePlayerInfo player, float waitSeconds)
    {
        yield return new WaitForSeconds(waitSeconds);
        // Creates the pawn only after the delay, then hands it to SpawnManager.
        SpawnManager.Spawn(CreatePlayerPawn(player));
    }

    protected virtual IEnumerator Spawn(BasePlayerInfo[] players, float waitSeconds)
    {
        yield return new WaitForSeconds(waitSeconds);

        // hide cursor when prompted to spawn again
        var canvas = FindObjectOfType<MainCanvas>();
        // Resets the canvas view before the first spawn, if a MainCanvas exists.
        if (canvas) canvas.GotoView(null);

        // spawn players
        SpawnManager.Spawn(players.Select(p => CreatePlayerPawn(p)).ToArray());
    }

    protected virtual Pawn CreatePlayerPawn(BasePlayerInfo player)
    {
        return player.CreatePawn();
    }
    
    protected virtual void OnPlayerSuicide(BasePlayerInfo player, HitActorEffect effect, float damage)
    {
    }

    protected virtual void OnPlayerKill(BasePlayerInfo killer, BasePlayerInfo victim, HitActorEffect effect, float damage)
    {
        CheckScoreLimit(killer);
    }

    public virtual void OnOutsideBoundsKill(BasePlayerInfo player)
    {
    }

    public virtual void OnDrowned(DrownEffect drownEffect, float damage)
    {
    }
    
    public virtual void OnTerminalCrush(BasePlayerInfo player, PhysicActor otherActor, Vector2 collisionPoint, float damage)
    {
    }

    /// <summary>
    /// Notifies the game mode that a player has been eliminated.
    /// </summary>
    public void OnTerminalHit(BasePlayerInfo victim, HitActorEffect hitActorEffect, float damage)
    {
        // A hit from the victim's own effect counts as suicide. A hit with no player, for example
        // from the environment, reaches neither hook.
        if (victim == hitActorEffect.Player)
        {
            OnPlayerSuicide(victim, hitActorEffect, damage);
        }
        else if (hitActorEffect.Player != null)
        {
            OnPlayerKill(hitActorEffect.Player, victim, hitActorEffect, damage);
        }
    }

    private void Update()
    {
        GameTime += Time.deltaTime;
        CheckTimeLimit();

        OnUpdate();
    }

    protected virtual void OnUpdate()
    {
    }

    protected virtual void CheckTimeLimit()
    {
        if (!(Settings != null && Settings.TimeLimit.Get() > 0)) return;
        // TimeLimit is in minutes. For example, 5 ends the game once GameTime reaches 300 s.
        if (GameTime >= Settings.TimeLimit.Get() * 60)
            GameInfo.FinishGame();
    }

    protected virtual void CheckScoreLimit(BasePlayerInfo player)
    {
        if (!(Settings != null && Settings.ScoreLimit.Get() > 0)) return;
        // Checks only the killer's count after each kill. A limit of 0 or less turns this off.
        if (player.KillCount >= Settings.ScoreLimit.Get())
            GameInfo.FinishGame();
    }

    public virtual float GetGameTime()
    {
        if (Settings != null && Settings.TimeLimit.Get() > 0)
            return Settings.TimeLimit.Get() * 60 - GameTime;

        return GameTime;
    }

    public virtual void UpdateHud(HUD hud, BasePlayerInfo player)
    {
        hud.ClearInfo();
        hud.SetScore(player.KillCount, player.DeathCount);
        hud.SetTimer(GetGameTime());
    }

    protected void GiveWeapon(Pawn pawn, int weaponId)
    {
        // Creates a weapon from its prefab id and adds it to the pawn's inventory.
        pawn.Inventory.Add(CollectionManager.ActorCollection.Create<Weapon>(weaponId));
    }
}
