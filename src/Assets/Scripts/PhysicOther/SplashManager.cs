/*
 * Holds blood splash requests in a queue and turns them into visual effects and terrain paint once
 * per frame. Requests are dropped while the Blood setting is off. Each Update merges back-to-back
 * queued splashes whose start points lie close together into one larger splash. Each resulting
 * splash then spawns a blood effect and sprays blood onto the terrain. The terrain painter, effect
 * collections and physics manager are looked up once in Awake and used by Splash.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplashManager : Singleton<SplashManager>
{
    [SerializeField]
    protected float BloodAmountScale = 0.1f;
    [SerializeField]
    protected float BloodSizeDev = 0.2f;
    [SerializeField]
    protected float BloodPositionDev = 0.25f;
    [SerializeField]
    protected float BloodGravityOffset = 0.5f;
    [SerializeField]
    protected float BloodSplashMinDist = 0.5f;
    public bool DisableBlood;
    private readonly Queue<BloodSplash> _bloodSplashesQueue = new Queue<BloodSplash>();
    private Terrain2DPainter _terrain2DPainter;
    private CollectionManager _collectionManager;
    private PhysicManager _physicManager;

    private void Awake()
    {
        _terrain2DPainter = Singleton<Terrain2DPainter>.Find();
        _collectionManager = Singleton<CollectionManager>.Find();
        _physicManager = Singleton<PhysicManager>.Find();
        // The handler sets DisableBlood from the settings, so Apply starts dropping or accepting
        // new splashes once the setting changes.
        Settings.Subscribe(OnSettingsChanged);
    }

    private void OnSettingsChanged(Settings settings, BaseSetting changed)
    {
        DisableBlood = !settings.Blood.Get();
    }

    public void Apply(BloodSplash blood)
    {
        if (DisableBlood)
        {
            return;
        }

        _bloodSplashesQueue.Enqueue(blood);
    }

    public float GetBloodRadius(float amount)
    {
        // The radius grows with the square root of the amount, so the splash area grows in step
        // with the amount: with scale 0.1, amount 10 gives radius 1 and amount 40 gives radius 2.
        return Mathf.Sqrt(BloodAmountScale * amount);
    }

    private void Update()
    {
        BloodSplash last = null;

        // Neighbours are measured against the first splash of the current group, not the one
        // merged last. A far splash flushes the group and resets last, so the next pass starts a
        // new group from the remaining queue.
        while (_bloodSplashesQueue.Count > 0)
        {
            if (last == null)
            {
                last = _bloodSplashesQueue.Dequeue();
            }
            else
            {
                var splash = _bloodSplashesQueue.Peek();
                var dist = last.StartPosition - splash.StartPosition;

                if (Mathf.Abs(dist.x) < BloodSplashMinDist &&
                    Mathf.Abs(dist.y) < BloodSplashMinDist)
                {
                    _bloodSplashesQueue.Dequeue();
                    last.Amount += splash.Amount;
                }
                else
                {
                    Splash(last);
                    last = null;
                }
            }
        }

        if (last != null)
        {
            Splash(last);
        }
    }

    protected void Splash(BloodSplash blood)
    {
        var radius = GetBloodRadius(blood.Amount * (1 + BloodSizeDev *
            Random.Range(-1.0f, 1.0f)));
        var bloodFX = _collectionManager.FXCollection.BloodFXs.Create(true);
        bloodFX.transform.parent = transform;
        bloodFX.Setup(blood.EventTime, blood.StartPosition, radius);

        // Only directed splashes are pulled this far along gravity, and only for the terrain
        // spray; the effect above keeps the first position.
        if (blood.Direction != Vector2.zero)
        {
            blood.StartPosition -= BloodGravityOffset *
                _physicManager.GetGravityUp(blood.StartPosition).normalized;
        }

        _terrain2DPainter.SprayBlood(blood.StartPosition + MathExt.RandVector2(BloodPositionDev), radius);
    }
}
