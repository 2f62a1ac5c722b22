/*
 * Builds one ObjectQueue per effect prefab in Awake, precached with the counts below, and exposes
 * the queues for spawners such as DestructionManager, which calls Create(true) on them. A prefab
 * left empty in the inspector logs a warning and leaves its queue property null, so callers get
 * null for that effect.
 */
using UnityEngine;

public class FXCollection : MonoBehaviour
{
  #region Protected

  [SerializeField] protected BulletTrailFX BulletTrailPrefab;
  [SerializeField] protected HitParticles HitParticlesPrefab;
  [SerializeField] protected LightningArc LightningArcPrefab;
  [SerializeField] protected ExplosionFX ExplosionFXPrefab;
  [SerializeField] protected SoundFX SoundFXPrefab;
  [SerializeField] protected SpawnFX SpawnFXPrefab;
  [SerializeField] protected WaterSplashFX WaterSplashFXPrefab;
  [SerializeField] protected BloodFX BloodFXPrefab;
  
  /// <summary>
  /// These counts are handed to each queue's Precache: the frequent bullet trails and hit particles
  /// get 30, and lightning arcs get 2.
  /// </summary>
  [SerializeField] protected int BulletTrailPrecache = 30;
  [SerializeField] protected int HitParticlesPrecache = 30;
  [SerializeField] protected int LightningArcPrecache = 2;
  [SerializeField] protected int ExplosionFXPrecache = 10;
  [SerializeField] protected int SoundFXPrecache = 10;
  [SerializeField] protected int SpawnFXPrecache = 10;
  [SerializeField] protected int WaterSplashFXPrecache = 10;
  [SerializeField] protected int BloodFXPrecache = 10;

  #endregion
  
  #region Functions

  void Awake()
  {
    BulletTrails = Prepare(BulletTrailPrefab, BulletTrailPrecache);
    HitParticles = Prepare(HitParticlesPrefab, HitParticlesPrecache);
    LightningArcs = Prepare(LightningArcPrefab, LightningArcPrecache);
    ExplosionFXs = Prepare(ExplosionFXPrefab, ExplosionFXPrecache);
    SoundFXs = Prepare(SoundFXPrefab, SoundFXPrecache);
    SpawnFXs = Prepare(SpawnFXPrefab, SpawnFXPrecache);
    WaterSplashFXs = Prepare(WaterSplashFXPrefab, WaterSplashFXPrecache);
    BloodFXs = Prepare(BloodFXPrefab, BloodFXPrecache);
  }

  #endregion
  
  #region Public

  public ObjectQueue<BulletTrailFX> BulletTrails { get; private set; }
  public ObjectQueue<HitParticles> HitParticles { get; private set; }
  public ObjectQueue<LightningArc> LightningArcs { get; private set; }
  public ObjectQueue<ExplosionFX> ExplosionFXs { get; private set; }
  public ObjectQueue<SoundFX> SoundFXs { get; private set; }
  public ObjectQueue<SpawnFX> SpawnFXs { get; private set; }
  public ObjectQueue<WaterSplashFX> WaterSplashFXs { get; private set; }
  public ObjectQueue<BloodFX> BloodFXs { get; private set; }
  
  /// <summary>
  /// Shared by all eight effect kinds. It returns null when the prefab is missing, otherwise a new
  /// queue precached with the given count.
  /// </summary>
  private ObjectQueue<T> Prepare<T>(T prefab, int precache) where T : FX
  {
    if (!prefab)
    {
      Debug.LogWarning("Missing prefab");
      return null;
    }
    var queue = new ObjectQueue<T>(prefab);
    queue.Precache(precache);
    return queue;
  }
    
  #endregion
}
