/*
 * BunnyVoice picks and plays random voice lines on a single emitter and refuses to start a new
 * line while the emitter's source is still playing, except for death, which always plays.
 */
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

public class BunnyVoice : MonoBehaviour
{
    [SerializeField] protected AudioEmitter VoiceAudioEmitter;
    [SerializeField] protected SoundSet TauntSounds;
    [SerializeField] protected SoundSet GreedySounds;
    [SerializeField] protected SoundSet PainSounds;
    [SerializeField] protected SoundSet FearSounds;
    [SerializeField] protected SoundSet DeathSounds;
    [SerializeField] protected SoundSet BubbleSounds;
    [SerializeField] protected float TauntThreshold = 0.3f;
    [SerializeField] protected float PainThreshold = 0.5f;
    [SerializeField] protected float FearThreshold = 0.2f;

    protected bool IsReady
    {
        // Because one AudioSource carries every voice line, a line that is still playing blocks
        // all new lines except death.
        get { return !VoiceAudioEmitter.AudioSource.isPlaying; }
    }

    public void PlayTaunt(bool diving)
    {
        if (diving || !IsReady)
        {
            return;
        }

        VoiceAudioEmitter.Underwater = diving;
		// With TauntThreshold 0.3, a taunt plays about 70% of the time and a greedy line
		// otherwise.
		VoiceAudioEmitter.PlayRandom(UnityEngine.Random.value >= TauntThreshold ? TauntSounds : GreedySounds);
    }

    public void PlayGreedy(bool diving)
    {
        if (diving || !IsReady)
        {
            return;
        }

        VoiceAudioEmitter.Underwater = diving;
		VoiceAudioEmitter.PlayRandom(GreedySounds);
    }

    public void PlayPain(float health, bool diving)
    {
        // No pain line plays at zero health or below.
        if (health <= 0 || !IsReady)
        {
            return;
        }

        VoiceAudioEmitter.Underwater = diving;
        // Underwater damage always bubbles; above water, e.g. health 0.1 gives fear, 0.3 gives
        // pain and 0.6 gives silence with the default thresholds.
        if (diving)
        {
            VoiceAudioEmitter.PlayRandom(BubbleSounds);
        }
        else if (health < FearThreshold)
        {
            VoiceAudioEmitter.PlayRandom(FearSounds);
        }
        else if (health < PainThreshold)
        {
            VoiceAudioEmitter.PlayRandom(PainSounds);
        }
    }

    public void PlayDead(bool diving)
    {
        VoiceAudioEmitter.Underwater = diving;
		VoiceAudioEmitter.PlayRandom(DeathSounds);
    }
}
