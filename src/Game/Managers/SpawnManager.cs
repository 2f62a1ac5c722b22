/*
 * Places physic actors at spawn points and plays a spawn effect for each one. Awake finds every
 * Spawner in the scene and sorts it into per-category lists according to its filters. Initialize
 * must supply the players before the single-actor Spawn runs with RandomSpawners on, because that
 * path scores candidate points by their distance to living pawns. Batches go round-robin over an
 * optionally shuffled list, while a single actor takes the best of several random tries. In the
 * editor, the tries made for pawns are kept so they can be drawn as gizmos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SpawnManager : Singleton<SpawnManager>
{
    #region Fields

    readonly List<Spawner> _pawnSpawners = new List<Spawner>();
    readonly List<Spawner> _weaponSpawners = new List<Spawner>();
    readonly List<Spawner> _ammoSpawners = new List<Spawner>();
    readonly List<Spawner> _healingSpawners = new List<Spawner>();
    readonly List<Spawner> _utilitySpawners = new List<Spawner>();
    readonly List<Spawner> _carrotsSpawners = new List<Spawner>();

    /// <summary>
    /// Candidate points and pawn reference positions from the last editor pawn spawn, drawn by
    /// OnDrawGizmos; _spawnIteration marks the chosen candidate.
    /// </summary>
    readonly List<Vector2> _spawnIterations = new List<Vector2>();
    readonly List<Vector2> _referencePositions = new List<Vector2>();

    PlayerInfo[] _players;
    int _spawnIteration;

    CollectionManager _collectionManager;
    DestructionManager _destructionManager;

    [SerializeField]
    protected bool RandomSpawners = true;

    [SerializeField]
    protected int FindPlaceIterations = 5;

    #endregion

    #region Methods

    void Awake()
    {
        _collectionManager = Singleton<CollectionManager>.Find();
        _destructionManager = Singleton<DestructionManager>.Find();

        FilterSpawners();
    }

    public void Initialize(PlayerInfo[] players)
    {
        _players = players;
    }

    void FilterSpawners()
    {
        var spawners = FindObjectsOfType<Spawner>();

        foreach (var spawner in spawners)
        {
            var spawnFilters = spawner.SpawnFilters;
            // A spawner with no filters serves every category.
            if (spawnFilters == null || spawnFilters.Length == 0)
            {
                _pawnSpawners.Add(spawner);
                _weaponSpawners.Add(spawner);
                _ammoSpawners.Add(spawner);
                _healingSpawners.Add(spawner);
                _utilitySpawners.Add(spawner);
                _carrotsSpawners.Add(spawner);
            }
            else
            {
                if (spawnFilters.Contains(Spawner.SpawnFilter.Pawns))
                {
                    _pawnSpawners.Add(spawner);
                }

                // The Crates filter enrols the spawner in all five crate lists, and the individual
                // crate filters are then not checked.
                if (spawnFilters.Contains(Spawner.SpawnFilter.Crates))
                {
                    _weaponSpawners.Add(spawner);
                    _ammoSpawners.Add(spawner);
                    _healingSpawners.Add(spawner);
                    _utilitySpawners.Add(spawner);
                    _carrotsSpawners.Add(spawner);
                }
                else
                {
                    if (spawnFilters.Contains(Spawner.SpawnFilter.WeaponCrates))
                    {
                        _weaponSpawners.Add(spawner);
                    }

                    if (spawnFilters.Contains(Spawner.SpawnFilter.AmmoCrates))
                    {
                        _ammoSpawners.Add(spawner);
                    }

                    if (spawnFilters.Contains(Spawner.SpawnFilter.HealingCrates))
                    {
                        _healingSpawners.Add(spawner);
                    }

                    if (spawnFilters.Contains(Spawner.SpawnFilter.UtilityCrates))
                    {
                        _utilitySpawners.Add(spawner);
                    }

                    if (spawnFilters.Contains(Spawner.SpawnFilter.CarrotsCrates))
                    {
                        _carrotsSpawners.Add(spawner);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps an actor type to its list by base-class checks in this fixed order, so a type matching
    /// several checks gets the first match. Any other type gets null.
    /// </summary>
    List<Spawner> GetSpawners(Type actorType)
    {
        if (typeof(Pawn).IsAssignableFrom(actorType))
        {
            return _pawnSpawners;
        }

        if (typeof(WeaponCrate).IsAssignableFrom(actorType))
        {
            return _weaponSpawners;
        }

        if (typeof(AmmoCrate).IsAssignableFrom(actorType))
        {
            return _ammoSpawners;
        }

        if (typeof(HealingCrate).IsAssignableFrom(actorType))
        {
            return _healingSpawners;
        }

        if (typeof(UtilityCrate).IsAssignableFrom(actorType))
        {
            return _utilitySpawners;
        }

        if (typeof(CarrotsCrate).IsAssignableFrom(actorType))
        {
            return _carrotsSpawners;
        }

        return null;
    }

    /// <summary>
    /// The list is chosen from the static type T, not from each actor's runtime type.
    /// </summary>
    public void Spawn<T>(T[] actors) where T : PhysicActor
    {
        var spawners = GetSpawners(typeof(T));

        if (spawners.Count == 0)
        {
            Debug.LogWarning("No spawners for " + typeof(T));
            return;
        }

        if (RandomSpawners && spawners.Count > 1)
        {
            // Shuffling before the round-robin varies which spawner the first actor gets.
            Common.Shuffle(spawners);
        }

        for (int i = 0; i < actors.Length; i++)
        {
            // When there are more actors than spawners, the index wraps: 5 actors on 2 spawners
            // use spawners 0, 1, 0, 1, 0.
            var spawner = spawners[i % spawners.Count];
            Spawn(spawner, actors[i], spawner.GetSpawnPosition());
        }
    }

    public void Spawn(PhysicActor actor)
    {
        var spawners = GetSpawners(actor.GetType());

        if (spawners.Count == 0)
        {
            Debug.LogWarning("No spawners for " + actor);
            return;
        }

        var position = Vector2.zero;
        Spawner parameters = null;

        // Keeps the candidate whose summed squared distance to the other living pawns is largest,
        // out of FindPlaceIterations random spawner points (at least one).
        if (RandomSpawners)
        {
            var debugFit = Application.isEditor && actor is Pawn;
            if (debugFit)
            {
                _spawnIterations.Clear();
                _referencePositions.Clear();
            }

            var iterations = Mathf.Max(FindPlaceIterations, 1);
            // Starting at float.MinValue makes the first try win even when its sum is 0.
            var max = float.MinValue;
            var initialized = false;

            for (var i = 0; i < iterations; i++)
            {
                var spawner = spawners[Random.Range(0, spawners.Count)];
                var pos = spawner.GetSpawnPosition();
                var sum = 0f;
                if (debugFit)
                {
                    _spawnIterations.Add(pos);
                }

                foreach (var player in _players)
                {
                    var pawn = player.PawnController.Pawn;

                    if (pawn && pawn.IsAlive && actor != pawn)
                    {
                        sum += (pos - pawn.Position).sqrMagnitude;
                        initialized = true;

                        if (debugFit && i == 0)
                        {
                            _referencePositions.Add(pawn.Position);
                        }
                    }
                }

                // Ties keep the earlier candidate. For example, with pawns at (0,0) and (10,0),
                // candidate (5,0) scores 25 + 25 = 50, while (20,0) scores 400 + 100 = 500 and
                // wins.
                if (max < sum)
                {
                    max = sum;
                    position = pos;
                    parameters = spawner;

                    if (debugFit)
                    {
                        _spawnIteration = i;
                    }
                }

                // If no other living pawn was counted, every try would score 0, so the loop stops
                // after the first try and keeps it.
                if (!initialized)
                {
                    break;
                }
            }
        }
        else
        {
            // Without random spawners, the actor's Id picks the spawner, so an actor maps to the
            // same spawner while the list stays unchanged.
            parameters = spawners[actor.Id % spawners.Count];
            position = parameters.GetSpawnPosition();
        }

        Spawn(parameters, actor, position);
    }

    void Spawn(Spawner spawner, PhysicActor actor, Vector2 position)
    {
        spawner.Spawn(actor, position);

        // The effect is placed at the requested spawn point, not at the position the actor may be
        // moved to by ground projection.
        var fx = _collectionManager.FXCollection.SpawnFXs.Create(true);
        fx.transform.parent = _destructionManager.transform;
        fx.Setup(Time.time, position);
    }

    void OnDrawGizmos()
    {
        for (int i = 0; i < _spawnIterations.Count; i++)
        {
            // Yellow marks the chosen candidate and white the others; the green spheres are the
            // pawns the first try was scored against.
            Gizmos.color = i == _spawnIteration ? Color.yellow : Color.white;
            Gizmos.DrawSphere(_spawnIterations[i], 0.5f);
        }

        Gizmos.color = Color.green;

        foreach (var position in _referencePositions)
        {
            Gizmos.DrawSphere(position, 0.5f);
        }
    }

    #endregion
}
