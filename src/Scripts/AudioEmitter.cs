/*
 * Plays one sound at a time through the attached AudioSource, placing it relative to the listener
 * via AudioManager.CalcEmitterPosition from the parent's position. Play either starts a clip or
 * refreshes an identical loop that is already playing. SoftStop begins a linear fade that Update
 * completes. PlayRandom adds per-set throttling through the SoundSet's last play time and last
 * emitter. The emitter needs a parent transform, because its positions are computed from it.
 */
using UnityEngine;
 
[RequireComponent(typeof(AudioSource))]
public class AudioEmitter : MonoBehaviour 
{
  private AudioManager _audioManager;
  private bool _softStop;
  private float _softStart;
  private float _softVolume;
  private float _softTime;
  private bool _recalculatePosition;
  private Vector3 _lastPosition;
  private bool _underwater;
  
  public AudioSource AudioSource { get; private set; }

  void Awake()
  {
    AudioSource = GetComponent<AudioSource>();
    _audioManager = Singleton<AudioManager>.Find();
    AudioSource.spread = _audioManager.Spread;
  }

  void OnEnable()
  {
    _softStop = false;
  }

  void Update()
  {
    if (_softStop)
    {
      var stop = _softStart + _softTime;
      if (Time.time >= stop)
      {
        Stop();
      }
      else
      {
        // Linear fade from the volume captured in SoftStop: SoftStop(2) at t=10 with volume 0.8
        // gives 0.4 at t=11 and stops at t=12. A time of 0 stops on the next Update.
        AudioSource.volume = _softVolume * Mathf.Clamp01((stop - Time.time) / _softTime);
      }
    }
    if (AudioSource.isPlaying)
    {
      // Looped sounds follow their parent each frame, while one-shots stay where Play placed them.
      if (_recalculatePosition)
      {
        _lastPosition = _audioManager.CalcEmitterPosition(transform.parent.position);
      }
      transform.position = _lastPosition;
    }
  }

  /// <summary>
  /// Play specified sound.
  /// </summary>
  /// <param name="sound">Sound to play</param>
  /// <param name="scaleVolume">Override volume (relative 0.0-1.0)</param>
  /// <param name="speed">Override pitch speed (e.g 0.9-1.1)</param>
  /// <returns>True if sound started</returns>
  public bool Play(Sound sound, float scaleVolume = 1.0f, float speed = 1.0f)
  {
    if (!sound.AudioClip)
    {
      Debug.LogWarning("Invalid sound " + transform.parent.name);
      return false;
    }
    // Validate volume
    var volume = sound.Volume * scaleVolume;
    if (volume < sound.MinVolume)
    {
      return false;
    }
    // Check same looped playing
    if (sound.Looped && AudioSource.loop && AudioSource.isPlaying && (AudioSource.clip == sound.AudioClip))
    {
      _softStop = false;
      AudioSource.volume = volume;
      AudioSource.pitch = speed;
      return true;
    }
    // Start
    Stop();
    _lastPosition = _audioManager.CalcEmitterPosition(transform.parent.position);
    transform.position = _lastPosition;
    AudioSource.clip = sound.AudioClip;
    AudioSource.loop = _recalculatePosition = sound.Looped;
    AudioSource.time = sound.Offset;
    AudioSource.volume = volume;
    AudioSource.pitch = speed;
    if (sound.Delay > 0)
    {
      // Delay is divided by speed so it scales with pitch, e.g. 0.5 s at speed 2 waits 0.25 s.
      AudioSource.PlayDelayed(sound.Delay / speed);
    } 
    else
    {
      AudioSource.Play();
    }
    return true;
  }

  public void Stop()
  {
    _softStop = false;
    AudioSource.Stop();
  }

  public void SoftStop(float time)
  {
    _softStop = true;
    _softStart = Time.time;
    _softVolume = AudioSource.volume;
    _softTime = time;
  }
  
  public bool Underwater
  {
    get
    {
      return _underwater;
    }
    set
    {
      // Only swaps the mixer group on an actual change; setting false puts it back to null, the
      // source's default output.
      if (_underwater == value)
      {
        return;
      }
      _underwater = value;
      AudioSource.outputAudioMixerGroup = _underwater ? _audioManager.UnderwaterAudio : null;
    }
  }
  
  /// <summary>
  /// Play sound from the set.
  /// </summary>
  /// <param name="soundSet">Set of sound to choose randomly from</param>
  /// <param name="scaleVolume">Override volume (0.0-1.0)</param>
  /// <param name="speed">Override pitch speed (e.g 0.9-1.1)</param>
  /// <returns>True is succeed</returns>
  /// <remarks>Do not randomise sound set's sound volume</remarks>
  public bool PlayRandom(SoundSet soundSet, float scaleVolume = 1.0f, float speed = 1.0f)
  {
    if (!soundSet.IsValid)
    {
      Debug.LogWarning("SoundSet is empty " + transform.parent.name);
      return false;
    }
    var sound = soundSet.GetRandom();
    // Within Margin seconds of the set's last play, e.g. Margin 0.1 with the last play at 5.00 and
    // this call at 5.05, nothing new starts. Instead, the emitter that played last is raised to
    // this sound's volume if it is quieter, so rapid repeats merge into one louder sound.
    if ((soundSet.Margin > 0) && ((Time.time - soundSet.LastPlayedTime) < soundSet.Margin))
    {
      var lastEmitter = soundSet.LastAudioEmitter;
      if (lastEmitter)
      {
        var volume = scaleVolume * sound.Volume;
        if (lastEmitter.AudioSource.volume < volume)
        {
          lastEmitter.AudioSource.volume = volume;
        }
      }
      return false;
    }
    if (Play(sound, scaleVolume, speed))
    {
      soundSet.LastPlayedTime = Time.time;
      soundSet.LastAudioEmitter = this;
      return true;
    }
    return false;
  }
}
