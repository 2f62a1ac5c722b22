/*
 * A special weapon with no shot of its own. While primary or alternate fire is held, it sprays
 * foam, pushes the owner back along the aim, and shoves the first actor caught by a circle cast.
 * Fixed updates add Power and PowerAlt for the held inputs into _currentPower. Frame updates scale
 * foam emission, foam velocity and the owner sound's volume and pitch by that power. Unequipping
 * stops the foam and clears its particles. The owner-sound overrides do nothing, so the foam code
 * calls the base versions directly.
 */
using RestorableObject;
using UnityEngine;

public class Extinguisher : SpecialWeapon
{
	[SerializeField]
	protected ParticleEmitter Foam;
	[SerializeField]
	protected float PushRange = 5;
	[SerializeField]
	protected float PushRadius = 0.5f;
    [SerializeField]
    protected float PowerToPush = 0.5f;

    [Restore(Cycle.Mission)]
    private float _currentPower;
	private float _minEmission;
	private float _maxEmission;
	private Vector3 _velocity;

    /// <summary>
    /// Share of full power: 1 with both inputs held, Power / (Power + PowerAlt) with only primary
    /// held.
    /// </summary>
    private float PowerScale { get { return _currentPower / (Power + PowerAlt); } }
    /// <summary>
    /// Power 3 and PowerAlt 1 with only primary held give scale 0.75, so the pitch is FirePitch *
    /// (1 - 0.75 + 0.25) = 0.5 * FirePitch.
    /// </summary>
    private float Pitch { get { return FirePitch * (1 - PowerScale + PowerAlt / (Power + PowerAlt)); } }
    /// <summary>
    /// Push reach grows with power and equals PushRange at full power.
    /// </summary>
    private float Range { get { return PowerScale * PushRange; } }

    protected override void Awake()
    {
        base.Awake();

        // The authored emission and velocity are saved as the full-power values that UpdateFoam
        // scales down from.
        _minEmission = Foam.minEmission;
        _maxEmission = Foam.maxEmission;
        _velocity = Foam.localVelocity;

        var main = WeaponMain.GetComponent<SpriteRenderer>();
        var foam = Foam.GetComponent<ParticleRenderer>();
        foam.sortingLayerID = main.sortingLayerID;
        // Foam draws on the weapon sprite's sorting layer, one order behind it.
        foam.sortingOrder = main.sortingOrder - 1;
    }

	protected override void OnEquip(bool equipped)
    {
	    base.OnEquip(equipped);

        if (!equipped)
        {
            // Stopping the foam also stops the owner sound through the base call.
            StopFoam();

            // clear remaining particles
            Foam.ClearParticles();
        }
	}

	/// <summary>
	/// Left empty so a shot spawns nothing; all effects run in the update methods.
	/// </summary>
	protected override void Fire(float time)
    {
    }

    protected override void UpdateEquipped()
    {
	    base.UpdateEquipped();

        // The emitter's right axis points opposite the aim.
        Foam.transform.right = -Owner.AimDirection;

	    if (IsFirePressed || IsFireAltPressed)
        {
            // The first pressed frame only starts the foam; scaling starts on the next frame.
            if (!Foam.emit)
            {
                StartFoam();
            }
            else
            {
                UpdateFoam();
            }
	    }
	    else
	    {
            StopFoam();
	    }
    }

    private void StartFoam()
    {
        Foam.emit = true;

        base.PlayOwnerSound(FireSound, PowerScale, Pitch);
    }

    private void UpdateFoam()
    {
        var scale = PowerScale;
        OwnerAudioEmitter.AudioSource.pitch = Pitch;
        OwnerAudioEmitter.AudioSource.volume = scale;
        Foam.minEmission = scale * _minEmission;
        Foam.maxEmission = scale * _maxEmission;
        Foam.localVelocity = scale * _velocity;
    }

    private void StopFoam()
    {
        Foam.emit = false;

        base.StopOwnerSound();
    }

    protected override void FixedUpdateEquipped()
    {
        base.FixedUpdateEquipped();

        // Power is rebuilt from scratch each fixed step, so it falls to 0 as soon as both inputs
        // are released.
        _currentPower = 0;

        if (IsFirePressed)
        {
            _currentPower += Power;
        }
        if (IsFireAltPressed)
        {
            _currentPower += PowerAlt;
        }

        if (_currentPower > 0)
        {
            // A reaction force pushes the owner against the aim, in proportion to the current
            // power.
            Owner.AddForce(-_currentPower*Owner.AimDirection);

            Push();
        }
    }

    private void Push()
    {
        var range = Range;

        // The owner is excluded only while the cast runs.
        Owner.IgnoreOverlap = true;
        var hit = PhysicManager.CircleCast(Owner.Origin, PushRadius, Owner.AimDirection, range);
        Owner.IgnoreOverlap = false;

        if (hit.collider)
        {
            var actor = PhysicManager.GetActor(hit.collider);
            // The force fades linearly with hit distance, from full at 0 to none at range +
            // PushRadius, and acts against the hit normal. With range 4, radius 0.5 and distance
            // 1, the factor is 1 - 1/4.5 ≈ 0.78.
            if (actor)
            {
                // acceleration = -kx
                actor.AddForce(-(1 - hit.distance/(range + PushRadius)) * _currentPower*PowerToPush*hit.normal);
            }
        }
    }

    /// <summary>
    /// A call through this override does nothing; StartFoam and StopFoam reach the sound by calling
    /// base explicitly.
    /// </summary>
    protected override void PlayOwnerSound(Sound sound, float volume, float speed)
    {
        // do nothing
    }

    protected override void StopOwnerSound()
    {
        // do nothing
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (!Owner) return;

        var end = Owner.Origin + Range * Owner.AimDirection;
        GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = Gizmos.color = Color.blue;
        Gizmos.DrawLine(Owner.Origin, end);
        GizmosExt.DrawPolygon(PolygonFactory.Circle(end,PushRadius,10));
    }
}
