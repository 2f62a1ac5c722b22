using UnityEngine;

/// <summary>
/// The burst where something is hit, in the colour of what was hit, with its sound.
/// </summary>
public class HitParticles : FX
{
    private Transform _attached;
    private Vector3 _localPosition;

    public Color Color { get; private set; }

    public void Setup(float time, Vector2 position, Vector2 normal, float scale, Color color, SoundSet sounds, float volume)
    {
        Begin(time, position, scale);
        transform.rotation = Quaternion.LookRotation(Vector3.forward, normal);
        Color = color;
        _attached = null;

        var emitter = GetComponent<AudioEmitter>();
        if (emitter && sounds != null && sounds.IsValid)
        {
            emitter.PlayRandom(sounds, volume);
        }
    }

    /// <summary>Follows the actor while the effect plays.</summary>
    public void Attach(PhysicActor actor)
    {
        _attached = actor.EffectAnchor;
        _localPosition = _attached.InverseTransformPoint(transform.position);
    }

    protected override void Update()
    {
        if (_attached)
        {
            transform.position = _attached.TransformPoint(_localPosition);
        }
        base.Update();
    }
}
