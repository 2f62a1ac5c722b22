/*
 * Plays a sound at a position; the effect lasts the sound's delay plus its clip length, or 0.1
 * seconds without a clip.
 */
using UnityEngine;

[RequireComponent(typeof(AudioEmitter))]
public class SoundFX : FX
{
    public void Setup(float time, Vector2 position, Sound sound)
    {
        Begin(time, position);
        var emitter = GetComponent<AudioEmitter>();
        emitter.Play(sound);
        Duration = sound.AudioClip ? sound.Delay + sound.AudioClip.length : 0.1f;
    }
}
