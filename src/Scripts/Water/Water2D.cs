using UnityEngine;

/// <summary>
/// The water volume: a trigger on the water layer, so that rays register the crossing, which keeps count of
/// the actors' colliders inside it.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class Water2D : Singleton<Water2D>
{
    public Color DefaultHitColor = new Color(0.3f, 0.45f, 0.8f);
    public SoundSet HitSounds;
    public float RayPenetration = 0.5f;

    private BoxCollider2D _volume;
    private PhysicManager _physicManager;

    private void Awake()
    {
        _volume = GetComponent<BoxCollider2D>();
        _volume.isTrigger = true;
        gameObject.layer = PhysicManager.WaterLayer;
        _physicManager = Singleton<PhysicManager>.Find();
    }

    public bool UnderWater(Vector2 position)
    {
        return _volume.OverlapPoint(position);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        var actor = _physicManager.GetActor(other);
        if (actor)
        {
            actor.WateredCount++;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        var actor = _physicManager.GetActor(other);
        if (actor && actor.WateredCount > 0)
        {
            actor.WateredCount--;
        }
    }
}
