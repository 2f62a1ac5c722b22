/*
 * Base for spawn points. Subclasses choose a position in GetSpawnPosition, and Spawn moves an
 * actor there, optionally drops it onto the ground, then calls OnSpawn. SpawnFilters decide which
 * actor categories SpawnManager assigns to this spawner.
 */
using UnityEngine;

public abstract class Spawner : SceneObject
{
    #region Constants

    public enum SpawnFilter
    {
        Pawns,
        Crates,
        WeaponCrates,
        AmmoCrates,
        HealingCrates,
        UtilityCrates,
        CarrotsCrates
    }

    #endregion

    #region Fields

    [SerializeField]
    protected bool PlaceOnGround = true;

    [SerializeField]
    protected float MaxGroundDist = 10;

    /// <summary>
    /// Null or empty means the spawner is used for every category.
    /// </summary>
    public SpawnFilter[] SpawnFilters;

    #endregion

    #region Methods

    protected virtual void Awake()
    {
    }

    public void Spawn(PhysicActor actor, Vector2 position)
    {
        actor.Position = position;

        // If projection finds no ground within MaxGroundDist, the actor keeps the raw spawn
        // position.
        if (PlaceOnGround && actor.ProjectOnGround(MaxGroundDist, out position))
        {
            actor.Position = position;
        }

        // OnSpawn runs only after the final position is set.
        actor.OnSpawn();
    }

    public abstract Vector2 GetSpawnPosition();

    protected virtual void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position - 1 * Vector3.right, transform.position + 1 * Vector3.right);
        Gizmos.DrawLine(transform.position - 1 * Vector3.up, transform.position + 1 * Vector3.up);
    }

    #endregion
}
