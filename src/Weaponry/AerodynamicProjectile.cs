/*
 * Adds aerodynamic behaviour to an explosive projectile. After the base fixed update, each step
 * applies three effects: a torque that turns the body toward its steering vector, a force
 * cancelling velocity along Up, and a brake against forward motion along Right. Each effect is
 * skipped when its force setting is zero or negative. Subclasses change the steering direction or
 * scale the forces by overriding the virtual members.
 */
using UnityEngine;

using Calbefen;

public abstract class AerodynamicProjectile : ExplosiveProjectile
{
    /// <summary>
    /// Steering torque is clamped to plus or minus inertia times this value, which bounds its
    /// angular acceleration whatever the body's inertia.
    /// </summary>
    private const float MaxTorque = 600;
    
    [SerializeField] protected float AirSteeringForce = 0.1F;
    [SerializeField] protected float AirLiftingForce = 1;
    [SerializeField] protected float AirBrakingForce = 0.2F;
    
	protected override void FixedUpdate()
    {
		base.FixedUpdate();

        if (AirSteeringForce > 0) {
            AirSteer(AirSteeringForce);
        }
        
        if (AirLiftingForce > 0) {
            AirLift(AirLiftingForce);
        }

        if (AirBrakingForce > 0) {
            AirBrake(AirBrakingForce);
        }
	}

    protected virtual Vector2 SteeringVector { get { return Rigidbody2D.velocity; } }

    /// <summary>
    /// Uprightness is the dot of Up with the reversed steering vector, rotated back by one step of
    /// the current spin. The target spin is sized so the torque works out to force times
    /// uprightness: inertia 0.5, step 0.02, force 0.1 and uprightness 1 give a target of 0.004 and
    /// a torque of 0.1.
    /// </summary>
    protected virtual void AirSteer(float airSteeringForce)
    {
        float inertia = Rigidbody2D.inertia;
        float deltaTime = Time.fixedDeltaTime;
        Quaternion delta = Quaternion.Euler(0, 0, -deltaTime * AngularVelocityDeg);

        float uprightness = Vector2.Dot(-(delta * SteeringVector), Up);

        float angularVelocity = AngularVelocityRad;
        float targetAngularVelocity = deltaTime * airSteeringForce * uprightness / inertia;

        // When already spinning the same way faster than the target, no torque is added; if
        // slower, only the missing difference is applied.
        if (angularVelocity * targetAngularVelocity > 0) {
            if (Mathf.Abs(angularVelocity) > Mathf.Abs(targetAngularVelocity)) {
                return;
            }

            targetAngularVelocity -= angularVelocity;
        }

        float bound = inertia * MaxTorque;
        float torque = Mathf.Clamp(inertia * targetAngularVelocity / deltaTime, -bound, bound);

        Rigidbody2D.AddTorque(torque);
    }

    /// <summary>
    /// Removes velocity along Up. The force is the smaller of the setting and mass times that speed
    /// divided by the step, which is the force that would cancel that speed in one step, so it does
    /// not push past zero.
    /// </summary>
    protected virtual void AirLift(float airLiftingForce)
    {
        float lift = Vector2.Dot(Up, Rigidbody2D.velocity);
        float force = Mathf.Sign(lift) * Mathf.Min(Rigidbody2D.mass * Mathf.Abs(lift) / Time.fixedDeltaTime, airLiftingForce);
        AddForce(-Up * force);
    }

    protected virtual void AirBrake(float airBrakingForce)
    {
        float forward = Vector2.Dot(Right, Rigidbody2D.velocity);

        // Brakes only motion along +Right; backward motion is left alone, so the sign below is
        // always positive.
        if (forward <= 0) {
            return;
        }

        float force = Mathf.Sign(forward) * Mathf.Min(Rigidbody2D.mass * Mathf.Abs(forward) / Time.fixedDeltaTime, airBrakingForce);
        AddForce(-Right * force);
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (!Rigidbody2D) {
            return;
        }

        Vector3 worldCenterOfMass = Rigidbody2D.worldCenterOfMass;
        
        Gizmos.color = Color.red;
        // Red line along the transform's right, five times the steering force long.
        Gizmos.DrawLine(worldCenterOfMass, worldCenterOfMass + transform.right * AirSteeringForce * 5);
    }
}
