/*
 * Holds prefabs for four actor kinds (projectiles, weapons, bunnies and crates) and hands out
 * instances by kind and numeric id. Awake runs Prepare on each list. Prepare gives every prefab
 * its list index as Id, records it by PublicName and builds one precached ObjectQueue per prefab.
 * Create, Count and GetActorId read those caches, so they find prefabs only after Awake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActorCollection : MonoBehaviour
{
  #region Protected

  /// <summary>
  /// Per-kind lookup tables: Queues is indexed by prefab id, and ByName maps a public name to the
  /// prefab carrying that id.
  /// </summary>
  private class Cache<T> where T : Actor
  {
    public List<ObjectQueue<T>> Queues = new List<ObjectQueue<T>>();
    public Dictionary<string, T> ByName = new Dictionary<string, T>();
  }
  
  [SerializeField] protected List<Projectile> ProjectilePrefabs = new List<Projectile>();
  [SerializeField] protected List<Weapon> WeaponPrefabs = new List<Weapon>();
  [SerializeField] protected List<Bunny> BunnyPrefabs = new List<Bunny>();
  [SerializeField] protected List<Crate> CratePrefabs = new List<Crate>();
  [SerializeField] protected int ProjectilePrecache = 4;
  [SerializeField] protected int WeaponPrecache = 4;
  [SerializeField] protected int BunnyPrecache = 4;
  [SerializeField] protected int CratePrecache = 4;

  private readonly Cache<Projectile> _projectiles = new Cache<Projectile>();
  private readonly Cache<Weapon> _weapons = new Cache<Weapon>();
  private readonly Cache<Bunny> _bunnies = new Cache<Bunny>();
  private readonly Cache<Crate> _crates = new Cache<Crate>();
  
  #endregion
  
  #region Functions

  void Awake()
  {
    Prepare(ProjectilePrefabs, _projectiles, ProjectilePrecache);
    Prepare(WeaponPrefabs, _weapons, WeaponPrecache);
    Prepare(BunnyPrefabs, _bunnies, BunnyPrecache);
    Prepare(CratePrefabs, _crates, CratePrecache);
  }

  #endregion

  #region Public

  public int BunnyPrefabCount { get { return BunnyPrefabs.Count; } }
  
  /// <summary>
  /// Walks the prefab list once, and index i becomes both the prefab's Id and its position in
  /// Queues, so Queues[prefab.Id] is that prefab's queue. Prefabs with a null or empty PublicName
  /// stay reachable by id only. When two prefabs share a name, the later one overwrites the earlier
  /// in ByName.
  /// </summary>
  private void Prepare<T>(List<T> prefabs, Cache<T> cache, int precache) where T : Actor
  {
    for (int i = 0; i < prefabs.Count; i++)
    {
      var prefab = prefabs[i];
      prefab.Id = i;
      if (!string.IsNullOrEmpty(prefab.PublicName))
      {
        cache.ByName[prefab.PublicName] = prefab;
      }
      var queue = new ObjectQueue<T>(prefab);
      queue.Precache(precache);
      cache.Queues.Add(queue);
    }
  }

  /// <summary>
  /// Dispatches on the exact type argument, so only the four listed kinds match; a subclass or any
  /// other Actor type returns null. The result is whatever the matching queue hands out, cast back
  /// to T.
  /// </summary>
  public T Create<T>(int id, bool activated = false) where T : Actor
  {
    if (typeof(T) == typeof(Projectile))
    {
      return Create(_projectiles, id, activated) as T;
    }
    if (typeof(T) == typeof(Weapon))
    {
      return Create(_weapons, id, activated) as T;
    }
    if (typeof(T) == typeof(Bunny))
    {
      return Create(_bunnies, id, activated) as T;
    }
    if (typeof(T) == typeof(Crate))
    {
      return Create(_crates, id, activated) as T;
    }
    return null;
  }

  private T Create<T>(Cache<T> cache, int id, bool activated) where T : Actor
  {
    // Ids outside 0..Count-1 give null instead of throwing, e.g. id 3 when there are three
    // prefabs.
    if ((id < 0) || (id >= cache.Queues.Count)) 
    {
      return null;
    }
    return cache.Queues[id].Create(activated);
  }

  /// <summary>
  /// Creates one instance of every prefab of the kind, with element i coming from id i. A kind that
  /// Count does not recognise yields an empty array.
  /// </summary>
  public T[] Create<T>(bool activated) where T : Actor
  {
    var actors = new T[this.Count<T>()];
    for (int i = 0; i < actors.Length; i++)
    {
      actors[i] = Create<T>(i, activated);
    }
    return actors;
  }

  /// <summary>
  /// Counts queues, which equal the prefab count once Awake has run; before that, or for an
  /// unlisted type, the result is 0.
  /// </summary>
  public int Count<T>() where T : Actor
  {
    if (typeof(T) == typeof(Projectile))
    {
      return _projectiles.Queues.Count;
    }
    if (typeof(T) == typeof(Weapon))
    {
      return _weapons.Queues.Count;
    }
    if (typeof(T) == typeof(Bunny))
    {
      return _bunnies.Queues.Count;
    }
    if (typeof(T) == typeof(Crate))
    {
      return _crates.Queues.Count;
    }
    return 0;
  }

  public Sprite GetWeaponIcon(int id)
  {
    if ((id < 0) || (id >= WeaponPrefabs.Count))
    {
      return null;
    }
    return WeaponPrefabs[id].Icon;
  }

  /// <summary>
  /// Reads the serialized prefab lists directly, so it works without Awake having run. Negative
  /// ids, out-of-range ids and unlisted types give null.
  /// </summary>
  public string GetActorName<T>(int id) where T : Actor
  {
    if (id < 0)
    {
      return null;
    }
    if (typeof(T) == typeof(Projectile) && (id < ProjectilePrefabs.Count)) 
    {
      return ProjectilePrefabs[id].PublicName;
    }
    if (typeof(T) == typeof(Weapon) && (id < WeaponPrefabs.Count))
    {
      return WeaponPrefabs[id].PublicName;
    }
    if (typeof(T) == typeof(Bunny) && (id < BunnyPrefabs.Count))
    {
      return BunnyPrefabs[id].PublicName;
    }
    if (typeof(T) == typeof(Crate) && (id < CratePrefabs.Count))
    {
      return CratePrefabs[id].PublicName;
    }
    return null;
  }

  /// <summary>
  /// Inverse of GetActorName, but it goes through the ByName caches, so empty names, unnamed
  /// prefabs and unknown names all give null rather than an id.
  /// </summary>
  public int? GetActorId<T>(string name) where T : Actor
  {
    if (string.IsNullOrEmpty(name))
    {
      return null;
    }
    Projectile projectile;
    if ((typeof(T) == typeof(Projectile)) && _projectiles.ByName.TryGetValue(name, out projectile))
    {
      return projectile.Id;
    }
    Weapon weapon;
    if ((typeof(T) == typeof(Weapon)) && _weapons.ByName.TryGetValue(name, out weapon))
    {
      return weapon.Id;
    }
    Bunny bunny;
    if ((typeof(T) == typeof(Bunny)) && _bunnies.ByName.TryGetValue(name, out bunny))
    {
      return bunny.Id;
    }
    Crate crate;
    if ((typeof(T) == typeof(Crate)) && _crates.ByName.TryGetValue(name, out crate))
    {
      return crate.Id;
    }
    return null;
  }

  #endregion
}
