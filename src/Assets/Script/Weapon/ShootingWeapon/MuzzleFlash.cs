/*
 * Shows a muzzle flash with a randomised lifetime, size and spin. FireMuzzle sets the hide time
 * and transform and enables the renderers, and each later UpdateMuzzle call keeps them on only
 * while Time.time is before that time.
 */
using UnityEngine;

/// <summary>
/// The flash at a gun's muzzle, shown for a randomised while and size at each shot.
/// </summary>
public class MuzzleFlash : MonoBehaviour
{
    [SerializeField] protected float Size = 1.0f;

    private Renderer[] _renderers;
    private float _hideTime;

    private void Awake()
    {
        // Passing true also collects renderers on inactive children.
        _renderers = GetComponentsInChildren<Renderer>(true);
        Show(false);
    }

    public void FireMuzzle(float time, float timeToLive, float timeDev, float sizeDev)
    {
        // With time 10, timeToLive 0.1 and timeDev 0.5, the flash hides somewhere between 10.05
        // and 10.15.
        _hideTime = time + timeToLive * (1 + Random.Range(-timeDev, timeDev));
        var size = Size * (1 + Random.Range(-sizeDev, sizeDev));
        transform.localScale = new Vector3(size, size, 1);
        transform.localRotation = Quaternion.Euler(0, 0, Random.Range(0.0f, 360.0f));
        Show(true);
    }

    public void UpdateMuzzle()
    {
        Show(Time.time < _hideTime);
    }

    private void Show(bool visible)
    {
        foreach (var r in _renderers)
        {
            r.enabled = visible;
        }
    }
}
