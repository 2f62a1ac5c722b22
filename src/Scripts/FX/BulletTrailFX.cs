using UnityEngine;

/// <summary>
/// A shot's trail from start to end, fading from its start power to its end power.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class BulletTrailFX : FX
{
    private LineRenderer _line;
    private float _startWidth;
    private float _endWidth;

    private void Awake()
    {
        _line = GetComponent<LineRenderer>();
    }

    public void Setup(float time, Vector2 start, Vector2 end, float scale, float startPower, float endPower)
    {
        Begin(time, start);
        transform.localScale = Vector3.one;
        _startWidth = scale * startPower;
        _endWidth = scale * endPower;
        _line.SetVertexCount(2);
        _line.SetPosition(0, start);
        _line.SetPosition(1, end);
        _line.SetWidth(_startWidth, _endWidth);
    }

    protected override void Update()
    {
        var fade = 1 - Progress;
        _line.SetWidth(_startWidth * fade, _endWidth * fade);
        base.Update();
    }
}
