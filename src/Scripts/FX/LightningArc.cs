/*
 * Redraws a jittering line from the object's position to Target every frame. Its Update does not
 * call the base FX Update, so it is not returned to the pool after Duration.
 */
using UnityEngine;

/// <summary>
/// An animated arc from its position to its target; shown while its GameObject is active.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LightningArc : FX
{
    [SerializeField] protected int Segments = 12;
    [SerializeField] protected float Amplitude = 0.2f;

    private LineRenderer _line;
    private float _phase;

    public Color Color
    {
        // Fetches the LineRenderer itself instead of the cached field, so this also works before
        // Awake.
        set { GetComponent<LineRenderer>().SetColors(value, value); }
    }

    public Vector2 Target { get; set; }

    public float Speed { private get; set; }

    private void Awake()
    {
        _line = GetComponent<LineRenderer>();
        Speed = 1;
    }

    protected override void Update()
    {
        _phase += Speed * Time.deltaTime;
        Vector2 start = transform.position;
        var normal = (Target - start).Perpendicular().normalized;
        _line.SetVertexCount(Segments + 1);
        for (var i = 0; i <= Segments; i++)
        {
            var t = i / (float) Segments;
            // Sin(PI t) is zero at both ends, pinning the arc to start and Target. At t = 0.5 with
            // noise 0.75, the offset is 0.2 × 1 × 0.25 × 2 = 0.1.
            var offset = Amplitude * Mathf.Sin(Mathf.PI * t) * (Mathf.PerlinNoise(_phase, 3 * t) - 0.5f) * 2;
            _line.SetPosition(i, Vector2.Lerp(start, Target, t) + offset * normal);
        }
    }
}
