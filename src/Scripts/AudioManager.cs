/*
 * Central listener and music player. It loops the attached source's clip as music, reapplies music
 * and effects volume from Settings on every change, and maps world sound positions into listener
 * space for AudioEmitter. Initialize must hand over the split cameras before CalcEmitterPosition
 * is used.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioListener))]
[RequireComponent(typeof(AudioSource))]
public class AudioManager : Singleton<AudioManager>
{
  #region Protected

  const float MusicDelay = 0.2f;

  #endregion

  #region Public

  public AudioMixerGroup UnderwaterAudio;
  [System.NonSerialized] public float Spread = 180;
  
  #endregion

  #region Private

  private SplitCamera[] _splitCameras;
  private AudioSource _audioSource;
  
  #endregion

  #region Functions

  private void Awake()
  {
    _audioSource = GetComponent<AudioSource>();
    Settings.Subscribe(OnSettingsChanged);
  }

  private void Start()
  {
    if (_audioSource.clip)
    {
      // Music ignores listener pause and listener volume, so EffectsVolume leaves it alone and
      // only MusicVolume sets its level.
      _audioSource.ignoreListenerPause = true;
      _audioSource.ignoreListenerVolume = true;
      _audioSource.loop = true;
      if (!Application.isEditor)
      {
        _audioSource.PlayDelayed(MusicDelay);
      }
    }
    else
    {
      _audioSource.enabled = false;
    }
  }

  private void OnSettingsChanged(Settings settings, BaseSetting changed)
  {
    _audioSource.volume = settings.MusicVolume.Get();
    AudioListener.volume = settings.EffectsVolume.Get();
  }
  
  #endregion

  #region Public

  public void Initialize(SplitCamera[] splitCameras)
  {
    _splitCameras = splitCameras;
    if (transform.position != Vector3.zero)
    {
      Debug.LogWarning("Audio Listener should be centered");
    }
  }

  public Vector3 CalcEmitterPosition(Vector2 soundPosition)
  {
    SplitCamera nearestCamera = null;
    var sqrDist = float.MaxValue;
    // Picks the camera closest to the sound by squared distance, then expresses the sound in that
    // camera's local space. With the listener at the origin, the offset from listener to emitter
    // then equals the offset from camera to sound.
    foreach (var sc in _splitCameras)
    {
      var vec = soundPosition - sc.Position;
      var testSqrDist = vec.sqrMagnitude;
      if (sqrDist > testSqrDist)
      {
        sqrDist = testSqrDist;
        nearestCamera = sc;
      }
    }
    if (!nearestCamera)
    {
      Debug.LogWarning("No listener");
      return transform.position;
    }
    var listenerLocalPosition = nearestCamera.transform.InverseTransformPoint(soundPosition);
    listenerLocalPosition.z = transform.position.z;
    return listenerLocalPosition;
  }

  #endregion
}
