/*
 * The platform lifts along its own up axis toward a target speed with a capped force. It reverses
 * direction after being stuck in place longer than Wait. Stalls are detected by comparing its
 * position with the one from the last moving step.
 */
using LanteVio;
using UnityEngine;

public class Platform : PhysicActor
{
    [SerializeField]
    protected float Force = 30.0f;

    [SerializeField]
    protected float Speed = 1.0f;

    [SerializeField]
    protected float Wait = 1.5f;

    [SerializeField]
    protected float Margin = 0.1f;

    private Vector2 _lastPosition;

    #region Restorable State

    [Restore]
    private int _direction = 1;

    [Restore]
    private float _stopTime = -1.0f;

    #endregion

    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();
        OnRecycle();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _lastPosition = Position;
    }

    protected override void FixedUpdate()
    {
        // Direction and lift run before base.FixedUpdate, so this step's lift force is what gets
        // stored as the last force.
        UpdateDirection();
        Lift();

        base.FixedUpdate();
    }

    private void UpdateDirection()
    {
        if (_stopTime < 0.0f)
        {
            // Moving less than Margin since the last step starts the stall timer.
            if ((Position - _lastPosition).sqrMagnitude < Margin*Margin)
            {
                _stopTime = Time.time;
            }

            _lastPosition = Position;
        }
        else
        {
            if ((Position - _lastPosition).sqrMagnitude > Margin*Margin)
            {
                // Moving again cancels the stall and keeps the current direction.
                _stopTime = -1.0f;
            }
            else
            {
                if (Time.time - _stopTime > Wait)
                {
                    _direction = -_direction;
                    _stopTime = -1.0f;
                }
            }
        }
    }

    private void Lift()
    {
        float dt = Time.fixedDeltaTime;

        // Gravity's velocity change for this step is included, so the force can cancel gravity as
        // well as correct the speed.
        Vector2 gravityVel = PhysicManager.GetGravity(Position)*dt;

        float platformVel = Vector2.Dot(Rigidbody2D.velocity + gravityVel, transform.up);

        float destVelocity = _direction*Speed;

        float deltaVel = destVelocity - platformVel;
        float acc = deltaVel/Time.fixedDeltaTime;
        // Example: mass 10, a shortfall of 0.5 and dt 0.02 give 25 × 10 = 250, which is clamped to
        // Force 30.
        float force = Mathf.Clamp(acc*Rigidbody2D.mass, -Force, Force);

        AddForce(force*transform.up);
    }

    #endregion
}
