/*
 * A rocket projectile. Launch refills an energy emitter, each fixed step spends that energy as
 * thrust along −Right, and the trail stays on only while energy lasts. While energy remains and a
 * living Bazooka has a target, steering points at that target. Once the energy is spent, lift and
 * brake drop to the EnergyLessAero fraction of their settings.
 */
using UnityEngine;

public class Missle : AerodynamicProjectile
{
    [SerializeField] protected TrailRenderer TrailRenderer = null;
	
	[SerializeField] protected float EnergyLessAero = 0.2F;
	[SerializeField] protected float RocketEnergy = 500;
    [SerializeField] protected float RocketDuration = 2;
	
	private readonly EnergyEmitter _rocketEnergyEmitter = new EnergyEmitter();

    protected bool HasEnergy { get { return _rocketEnergyEmitter.Energy > 0; } }

    /// <summary>
    /// Keeps the current speed but points it at the bazooka's target, so the inherited steering
    /// turns toward the target instead of along the flight path.
    /// </summary>
    protected override Vector2 SteeringVector {
        get {
            Bazooka bazooka = Weapon as Bazooka;
            if (bazooka && bazooka.IsAlive) {
                if (bazooka.Target != null && HasEnergy) {
                    return (bazooka.Target.Value - WorldCenterOfMass).normalized * base.SteeringVector.magnitude;
                }
            }
            return base.SteeringVector;
        }
    }

	protected override void Launch(Vector2 direction, float energy, float duration)
	{
		base.Launch(direction, energy, duration);
		
		// Refuels on each launch: RocketEnergy is emitted in Constant mode over RocketDuration.
		_rocketEnergyEmitter.Reset(RocketEnergy, RocketDuration, EnergyEmitter.EmitMode.Constant);
        TrailRenderer.enabled = true;
	}
	
	protected override void Update()
	{
        base.Update();

        // The trail is switched off the first frame the energy runs out.
        if (TrailRenderer.enabled && !HasEnergy) {
            TrailRenderer.enabled = false;
        }
	}
	
	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		
		// Thrust is skipped while the body is kinematic, and each step takes only this step's
		// share of energy from the emitter.
		if (!Rigidbody2D.isKinematic && HasEnergy) {
			AddForce(-Right * _rocketEnergyEmitter.GetEnergy(Time.fixedDeltaTime));
		}
	}
	
	protected override void AirLift(float airLiftingForce)
	{
		if (!HasEnergy) {
			// Without energy, lift and brake shrink: the default 0.2 turns a lift of 1 into 0.2.
			airLiftingForce *= EnergyLessAero;
		}
		
		base.AirLift(airLiftingForce);
	}
	
	protected override void AirBrake(float airBrakingForce)
    {
		if (!HasEnergy) {
			airBrakingForce *= EnergyLessAero;
		}
		
		base.AirBrake(airBrakingForce);
    }

    protected override void OnDie()
    {
        base.OnDie();

        TrailRenderer.enabled = false;
    }
}
