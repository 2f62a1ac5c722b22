/*
 * Relaxes an offset pushed by Move back toward zero, stepped by Update.
 */
using System;

/// <summary>
/// A damped offset that relaxes back to 0.
/// </summary>
[Serializable]
public class Spring
{
    public float Stiffness = 200.0f;
    public float Damping = 10.0f;

    private float _velocity;

    public float X { get; private set; }

    public void Reset()
    {
        X = 0;
        _velocity = 0;
    }

    public void Move(float delta)
    {
        X += delta;
    }

    public void Update(float dt)
    {
        // Velocity is updated before position, so X moves with this step's new velocity.
        _velocity += (-Stiffness * X - Damping * _velocity) * dt;
        X += _velocity * dt;
    }
}
