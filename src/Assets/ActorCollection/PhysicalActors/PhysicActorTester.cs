/*
 * Debug tool with inspector fields for a collision point, velocities and scales. It caches the
 * PhysicActor on the same object on Awake, and its gizmo drawing returns early when none was
 * found.
 */
using UnityEngine;

[RequireComponent(typeof(PhysicActor))]
public class PhysicActorTester : DebugTool
{
    private PhysicActor _actor;

    public Vector2 CollisionPoint;

    public Vector2 LinearVelocity;

    public float AngularVelocity;

    public float GravityScale = 1.0f;

    public float GizmoScale = 1.0f;

    protected override void Awake()
    {
        base.Awake();
        _actor = GetComponent<PhysicActor>();
    }

    private void Update()
    {
    }

    private void OnDrawGizmos()
    {
        if (!_actor)
        {
            return;
        }
    }
}
