using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The water volume: a trigger that keeps count of the actors' colliders inside it. Rays register the crossing on its
/// surface, a collider on the water layer that the scene sets over it: the volume itself is on a layer rays ignore,
/// or a ray starting in it would hit it again at every step.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class Water2D : Singleton<Water2D>
{
    public Color DefaultHitColor = new Color(0.3f, 0.45f, 0.8f);
    public SoundSet HitSounds;
    public float RayPenetration = 0.5f;

    private readonly Dictionary<Collider2D, PhysicActor> _inside = new Dictionary<Collider2D, PhysicActor>();
    private BoxCollider2D _volume;
    private PhysicManager _physicManager;
    private CollectionManager _collectionManager;

    private void Awake()
    {
        _volume = GetComponent<BoxCollider2D>();
        _volume.isTrigger = true;
        _physicManager = Singleton<PhysicManager>.Find();
        _collectionManager = Singleton<CollectionManager>.Find();
    }

    public bool UnderWater(Vector2 position)
    {
        return _volume.OverlapPoint(position);
    }

    // A collider switched off (a dead pawn's, a pooled actor's) leaves without a message.
    private void FixedUpdate()
    {
        foreach (var other in _inside.Keys.Where(c => !c || !c.isActiveAndEnabled).ToArray())
        {
            Leave(other);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        OnTriggerStay2D(other);
    }

    // Counted once, for the actor it belongs to now (a pawn's collider goes to a ragdoll limb).
    private void OnTriggerStay2D(Collider2D other)
    {
        var actor = _physicManager.GetActor(other);
        PhysicActor counted;
        if (_inside.TryGetValue(other, out counted) && counted == actor)
        {
            return;
        }
        Leave(other);
        if (actor)
        {
            _inside[other] = actor;
            // A new collider bringing a dry actor in: a splash where it crosses the surface.
            if (!counted && actor.WateredCount == 0)
            {
                var fx = _collectionManager.FXCollection.WaterSplashFXs.Create(true);
                fx.transform.parent = transform;
                fx.Setup(Time.time, new Vector2(actor.Position.x, _volume.bounds.max.y));
            }
            actor.WateredCount++;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        Leave(other);
    }

    private void Leave(Collider2D other)
    {
        PhysicActor actor;
        if (_inside.TryGetValue(other, out actor) && _inside.Remove(other) && actor && actor.WateredCount > 0)
        {
            actor.WateredCount--;
        }
    }
}
