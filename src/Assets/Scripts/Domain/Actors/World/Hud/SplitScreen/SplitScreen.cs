using UnityEngine;

/// <summary>
/// Shares the screen between the players' cameras, and applies the image effect to all of them.
/// </summary>
public class SplitScreen : MonoBehaviour
{
    private SplitCamera[] _cameras = new SplitCamera[0];

    public void Initialize(SplitCamera[] cameras)
    {
        _cameras = cameras;

        var columns = cameras.Length > 1 ? 2 : 1;
        var rows = (cameras.Length + columns - 1) / columns;
        for (int i = 0; i < cameras.Length; i++)
        {
            var width = 1f / columns;
            var height = 1f / rows;
            // the last camera of an odd count takes the whole row
            if (i == cameras.Length - 1 && cameras.Length % columns != 0)
            {
                width = 1;
            }
            cameras[i].Camera.rect = new Rect((i % columns) * (1f / columns), 1 - (i / columns + 1) * height, width, height);
        }

        var audioManager = Singleton<AudioManager>.Find();
        if (audioManager)
        {
            audioManager.Initialize(cameras);
        }
    }

    public void SetImageEffect(SplitCamera.ImageEffect effect)
    {
        foreach (var camera in _cameras)
        {
            camera.Effect = effect;
        }
    }
}
