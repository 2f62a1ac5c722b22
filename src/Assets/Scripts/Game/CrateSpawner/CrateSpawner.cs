/*
 * Spawns crates over time. StartSpawningCrates starts one self-restarting coroutine per
 * StandardCrate kind. Each coroutine waits a random interval divided by that kind's spawn speed,
 * then spawns through SpawnManager if the kind is enabled and under MaxCrates. Live counts per
 * kind are raised in Spawn and lowered through OnCrateRemove. PackEquipables turns dropped
 * equipables into an inventory crate, or kills them when that crate kind is disabled. Awake must
 * run first, because it builds the id-indexed arrays and may replace WeaponProbabilities from a
 * user override keyed by weapon name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Spawner object for any crate
/// </summary>
public class CrateSpawner : Singleton<CrateSpawner>, ICustomOverrideable {

    /// <summary>
    /// The values double as crate prefab ids for ActorCollection.Create and as array indices, so
    /// they run from Weapon = 0 to Carrots = 4 and their order matters.
    /// </summary>
    public enum StandardCrate {
        // Primary functions, enabled by default
        Weapon, Ammo, Healing, Utility, Carrots
    }

    /// <summary>
    /// Inventory is 5, right after the five standard values, so one _enabledCrates array of length
    /// 6 can hold flags for both enums.
    /// </summary>
    public enum SpecialCrate {
        // Non-primary functions
        // Should be enabled by game modes when necessary
        Inventory = 5
    }

    /// <summary>
    /// The cap applies to each kind on its own, compared against that kind's counter.
    /// </summary>
    [SerializeField]
    protected int MaxCrates = 10;

    /// <summary>
    /// Range of the base interval in seconds, before it is divided by a kind's speed.
    /// </summary>
    [SerializeField]
    protected float MinSpawnTime = 2.0f, MaxSpawnTime = 4.0f;

    [SerializeField]
    protected float WeaponSpawnSpeed = 1.0f, AmmoSpawnSpeed = 1.0f;

    [SerializeField]
    protected float HealingSpawnSpeed = 1.0f, UtilitySpawnSpeed = 1.0f;

    /// <summary>
    /// At the default of 0, GetWaitSeconds returns -1 for carrots, so their coroutine ends at once
    /// and TriggerSpawn skips them.
    /// </summary>
    [SerializeField]
    protected float CarrotsSpawnSpeed;

    /// <summary>
    /// Indexed by weapon id, in the same order as the Weapon prefabs in ActorCollection, as the
    /// export and import below assume.
    /// </summary>
    public List<float> WeaponProbabilities = new List<float>();

    private SpawnManager _spawnManager;
    private CollectionManager _collectionManager;
    private StageManager _stageManager;

    // To help and speed up crate spawn adjustments, the following
    // arrays will be indexed by crate_id instead.
    // This means that ID conversions from and to each crate kind
    // will be fast and readable.

    // Array of values representing each crate kind.
    private StandardCrate[] _standardCrates;
    private SpecialCrate[] _specialCrates;

    // Counters that will assist the spawning
    // heuristics for each crate kind.
    // Will be indexed by crate_id.
    private int[] _crateCounter;

    // Flags that determine if a crate kind is spawnable
    // on this game mode. Will be indexed by crate_id.
    private bool[] _enabledCrates;

    private void Awake() {
        _spawnManager = Singleton<SpawnManager>.Find();
        _collectionManager = Singleton<CollectionManager>.Find();
        _stageManager = Singleton<StageManager>.Find();

        _standardCrates = EnumExt.GetValues<StandardCrate>().ToArray();
        _specialCrates = EnumExt.GetValues<SpecialCrate>().ToArray();

        _crateCounter = new int[_standardCrates.Length];
        // Every kind starts enabled; game modes can turn kinds off later through the Disable
        // methods.
        _enabledCrates = Enumerable.Repeat(true, _standardCrates.Length + _specialCrates.Length).ToArray();

        // Must come after the singleton lookups, because the export and import resolve weapon
        // names through _collectionManager.
        LookupOverride();
        // A count mismatch is only logged, and the list is kept as it is.
        if (WeaponProbabilities.Count != _collectionManager.ActorCollection.Count<Weapon>()) {
            Debug.LogWarningFormat("WeaponProbabilities count does not equal Weapon prefabs count: {0} != {1}",
                WeaponProbabilities.Count, _collectionManager.ActorCollection.Count<Weapon>());
        }
    }

    public void UpdateSettings(GameSettings gameSettings) {
        // Only these four values come from settings. Utility and carrot speeds and the spawn time
        // range keep their inspector values.
        MaxCrates = gameSettings.MaxCrates.Get();
        WeaponSpawnSpeed = gameSettings.WeaponSpawnSpeed.Get();
        HealingSpawnSpeed = gameSettings.HealingSpawnSpeed.Get();
        AmmoSpawnSpeed = gameSettings.AmmoSpawnSpeed.Get();
    }

    private float GetWaitSeconds(StandardCrate standardCrate) {
        switch (standardCrate) {
            case StandardCrate.Weapon:
                return GetWaitSeconds(WeaponSpawnSpeed);
            case StandardCrate.Ammo:
                return GetWaitSeconds(AmmoSpawnSpeed);
            case StandardCrate.Healing:
                return GetWaitSeconds(HealingSpawnSpeed);
            case StandardCrate.Utility:
                return GetWaitSeconds(UtilitySpawnSpeed);
            case StandardCrate.Carrots:
                return GetWaitSeconds(CarrotsSpawnSpeed);
        }
        // Reached only for values outside the enum; -1 means the same as "do not spawn".
        return -1;
    }

    private float GetWaitSeconds(float speed) {
        // For example, with the range 2 to 4 s and speed 2, the wait falls between 1 and 2 s. A
        // speed of 0 or less returns -1.
        return speed > 0 ? Random.Range(MinSpawnTime, MaxSpawnTime) / speed : -1;
    }

    public void StartSpawningCrates() {
        // Each call starts another full set of coroutines, so calling it twice doubles the spawn
        // rate.
        foreach (var standardCrate in _standardCrates) StartCoroutine(SpawnCoroutine(standardCrate));
    }

    public void TriggerSpawn(float time) {
        foreach (var standardCrate in _standardCrates) {
            var waitSeconds = GetWaitSeconds(standardCrate);

            if (waitSeconds <= 0) continue;

            // Spawns as many crates as would have appeared over the given time. For example, 30 s
            // with a wait of 3 s gives 10. This path ignores MaxCrates and the enabled flags.
            var times = Mathf.RoundToInt(time / waitSeconds);
            for (var i = 0; i < times; i++) {
                Spawn(standardCrate);
            }
        }
    }

    public void PackEquipables(List<Equipable> equipables, Vector2 position) {
        // When inventory crates are disabled, the dropped items are destroyed instead of packed.
        if (!_enabledCrates[(int)SpecialCrate.Inventory]) {
            foreach (var equipable in equipables) {
                equipable.Kill();
            }
        }
        else {
            var crate = _collectionManager.ActorCollection.Create<Crate>((int)SpecialCrate.Inventory) as InventoryCrate;
            Assert.IsNotNull(crate);

            crate.transform.parent = transform;

            crate.CrateSpawner = this;
            // Id 5 lies outside _crateCounter, so OnCrateRemove leaves the counters alone for this
            // crate.
            crate.CrateId = (int)SpecialCrate.Inventory;

            crate.Position = position;
            crate.Put(equipables);

            // The crate is placed at the given position and started directly, without going
            // through SpawnManager.
            crate.OnSpawn();

            // kill the crate if it is already outside the stage
            if (!_stageManager.Overlaps(position)) {
                // If the drop point lies outside the stage, the crate is sent straight to its
                // out-of-bounds handling.
                crate.OnOutsideBounds();
            }
        }
    }

    private IEnumerator SpawnCoroutine(StandardCrate standardCrate) {
        var waitSeconds = GetWaitSeconds(standardCrate);

        // A negative wait ends this kind's chain for good. Later speed changes do not restart it.
        if (waitSeconds >= 0) {
            yield return new WaitForSeconds(waitSeconds);
            // Both checks happen after the wait. A disabled or full kind keeps cycling and spawns
            // again once it is enabled or below the cap.
            if (_crateCounter[(int)standardCrate] < MaxCrates && _enabledCrates[(int)standardCrate]) {
                Spawn(standardCrate);
            }
            // Each cycle is a new coroutine that recomputes the wait, so speed changes take effect
            // on the next cycle.
            StartCoroutine(SpawnCoroutine(standardCrate));
        }
    }

    private void Spawn(StandardCrate standardCrate) {
        var id = (int)standardCrate;
        var crate = _collectionManager.ActorCollection.Create<Crate>(id);
        Assert.IsNotNull(crate);

        crate.transform.parent = transform;

        crate.CrateSpawner = this;
        crate.CrateId = id;

        // The count is raised before the crate is handed to SpawnManager.
        _crateCounter[id]++;
        _spawnManager.Spawn(crate);
    }

    public void OnCrateRemove(Crate crate) {
        // Special crates such as inventory crates don't have
        // a standard crate id and thus can't be counted.
        if (crate.CrateId >= 0 && crate.CrateId < _crateCounter.Length) {
            // Counts only ids that index _crateCounter, which leaves out special crates and ids
            // below zero.
            _crateCounter[crate.CrateId]--;
        }
    }

    #region Crate enabling/disabling functions
    private void SetCrateEnabled(int id, bool state) {
        // Takes a raw index, so standard ids 0 to 4 and the special id 5 share one array.
        _enabledCrates[id] = state;
    }

    public void EnableCrate(StandardCrate crate) {
        SetCrateEnabled((int)crate, true);
    }

    public void EnableCrate(SpecialCrate crate) {
        SetCrateEnabled((int)crate, true);
    }

    public void EnableAllCrates() {
        foreach (var standardCrate in _standardCrates) EnableCrate(standardCrate);
        foreach (var specialCrate in _specialCrates) EnableCrate(specialCrate);
    }

    public void DisableCrate(StandardCrate crate) {
        SetCrateEnabled((int)crate, false);
    }

    public void DisableCrate(SpecialCrate crate) {
        SetCrateEnabled((int)crate, false);
    }

    public void DisableAllCrates() {
        foreach (var standardCrate in _standardCrates) DisableCrate(standardCrate);
        foreach (var specialCrate in _specialCrates) DisableCrate(specialCrate);
    }
    #endregion

    #region Custom overrides
    public IOverride CreateOverride() {
        return new WeaponProbabilities();
    }

    public uint OverrideVersion {
        get { return 0; }
    }

    public string OverrideName {
        get { return "WeaponProbabilities"; }
    }

    public void CopyToOverride(IOverride rawUserData) {
    }

    public void CopyFromOverride(IOverride rawUserData) {
    }

    private void LookupOverride() {
        // Exports the current list by weapon name and passes it with an empty dictionary to
        // UserData.LookupOverride. When that returns true, whatever ended up in @default is
        // imported.
        var table = ExportProbabilities();
        var @default = new Dictionary<string, float>();

        if (UserData.LookupOverride(OverrideName, table, @default)) {
            ImportProbabilities(@default);
        }
    }

    private IDictionary<string, float> ExportProbabilities() {
        // Pairs each probability with its index and keys it by that weapon's name. ToDictionary
        // throws if two weapons share a name.
        return WeaponProbabilities
            .Select((value, idx) => new KeyValuePair<int, float>(idx, value))
            .ToDictionary(pair => _collectionManager.ActorCollection.GetActorName<Weapon>(pair.Key), pair => pair.Value);
    }

    private void ImportProbabilities(IDictionary<string, float> table) {
        // Starts from zero for every weapon. Names that do not resolve to an id are skipped, and
        // weapons missing from the table end up at 0.
        var probabilities = Enumerable
            .Repeat(0f, _collectionManager.ActorCollection.Count<Weapon>())
            .ToList();

        foreach (var pair in table) {
            var idx = _collectionManager.ActorCollection.GetActorId<Weapon>(pair.Key);
            if (!idx.HasValue) continue;
            probabilities[idx.Value] = pair.Value;
        }

        WeaponProbabilities = probabilities;
    }
    #endregion
}
