/*
 * Marks the playable area with a circle or box collider on this object and reports actors that
 * leave it. Awake finds the collider and looks up the terrain and physics managers. Initialize
 * sets up the terrain, and OnTriggerExit2D notifies the actor that owns any collider leaving the
 * trigger.
 */
using UnityEngine;

public class StageManager : Singleton<StageManager>
{
    #region Fields

    Collider2D _collider;

    Terrain2D _terrain;
    PhysicManager _physicManager;

    #endregion

    #region Properties

    public Vector2 WorldCenter
    {
        get { return transform.position; }
    }

    #endregion

    #region Methods

    void Awake()
    {
        // A circle collider takes precedence; the box collider is used only when there is no
        // circle.
        _collider = GetComponent<CircleCollider2D>();
        if (!_collider)
        {
            _collider = GetComponent<BoxCollider2D>();
        }

        _terrain = Singleton<Terrain2D>.Find();
        _physicManager = Singleton<PhysicManager>.Find();
    }

    public void Initialize()
    {
        _terrain.Initialize();
    }

    void OnTriggerExit2D(Collider2D other)
    {
        var actor = _physicManager.GetActor(other);

        if (actor)
        {
            actor.OnOutsideBounds();
        }
    }

    public bool Overlaps(Vector2 point)
    {
        return _collider.OverlapPoint(point);
    }

    #endregion
}
