/*
 * Builds a closed, bumpy ellipse outline as a Curve. The constructor first samples 100 points on
 * an ellipse. It then pushes randomly chosen groups of nine neighbouring points along their
 * normals. If enabled, it moves each chosen centre to the midpoint of its neighbours. Finally it
 * interpolates between consecutive points into the Curve. Normals come either from the ellipse
 * equation or from the average of the perpendiculars of the adjacent edges. The undeformed points
 * and the normal tips are attached to the curve as debug overlays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DeformedEllipseTerrain
{
    /// <summary>
    /// A step of 0.01 gives 1 / 0.01 = 100 points, spaced 2π·0.01 radians apart.
    /// </summary>
    private const float AngleStep = 0.01f;
    private const float InterpolateStep = 0.1f;

    /// <summary>
    /// Nine points per bump, at offsets -4 to +4 around the chosen centre.
    /// </summary>
    private const int PointGroupSize = 9;

    private readonly List<Vector3> _points;
    /// <summary>
    /// Centre index of each deformation step, in order. The same index can appear more than once.
    /// </summary>
    private readonly List<int> _peaks;

    private readonly List<Vector3> _normals;
    private readonly List<Vector3> _normalPoints; 

    /// <summary>
    /// Undeformed ellipse positions, kept only for the cyan debug overlay.
    /// </summary>
    private readonly List<Vector3> _originalPoints; 

    private readonly int _deformSteps;
    private readonly float _radiusX;
    private readonly float _radiusY;
    private readonly PcgRandom _rng;
    private readonly float _maxDistance;
    private readonly float _minDistance;
    private readonly bool _useAverageNormal;
    private readonly bool _recomputeNormals;
    private readonly bool _flattenPeaks;

    public DeformedEllipseTerrain(
        PcgRandom rng, 
        float radiusX, 
        float radiusY,
        int deformSteps, 
        float minDistance, 
        float maxDistance,
        bool useAverageNormal,
        bool recomputeNormals,
        bool flattenPeaks)
    {
        _points = new List<Vector3>();
        _peaks = new List<int>();
        _normals = new List<Vector3>();
        _normalPoints = new List<Vector3>();
        _originalPoints = new List<Vector3>();

        _rng = rng;
        _radiusX = radiusX;
        _radiusY = radiusY;
        _deformSteps = deformSteps;
        _minDistance = minDistance;
        _maxDistance = maxDistance;
        _useAverageNormal = useAverageNormal;
        _recomputeNormals = recomputeNormals;
        _flattenPeaks = flattenPeaks;

        MakeCircle();
        Deform();

        if (_flattenPeaks)
        {
            FlattenPeaks();
        }

        InterpolatePoints();
    }

    public Curve Curve { get; private set; }

    private void MakeCircle()
    {
        float angle = 0;
        int pointCount = Mathf.RoundToInt(1f / AngleStep);
        for (int i = 0; i < pointCount; ++i)
        {
            // The angle is advanced before use, so the first point lies at 2π/100 and the last at
            // 2π, which is on the +x axis.
            angle += 2f * Mathf.PI * AngleStep;
            float x = _radiusX * Mathf.Cos(angle);
            float y = _radiusY * Mathf.Sin(angle);

            var point = new Vector3(x, y);

            _points.Add(point);
            _originalPoints.Add(point);
        }

        // Normals are computed only after every point exists, because the averaging mode reads the
        // neighbours on both sides.
        for (int i = 0; i < pointCount; ++i)
        {
            _normals.Add(Vector3.zero);
            _normalPoints.Add(Vector3.zero);
            UpdateNormalAt(i);
        }
    }

    private void Deform()
    {
        var pointGroupOffsets = Enumerable.Range(0, PointGroupSize).Select(i => i - 4).ToArray();
        for (int i = 0; i < _deformSteps; ++i)
        {
            int target = _rng.Range32(0, _points.Count);
            // Maps the raw 32-bit value into [0, 1] and then into [min, max]. For example, with
            // min 1, max 2 and a raw value at half of uint.MaxValue, the distance is 1.5.
            float distance = ((float)_rng.Random32() / (uint.MaxValue)) * (_maxDistance - _minDistance) + _minDistance;

            foreach (var pointGroupOffset in pointGroupOffsets)
            {
                // Indices wrap around the closed loop. For example, target 98 with offset +4 on
                // 100 points gives index 2.
                int idx = MathExt.Mod(target + pointGroupOffset, _points.Count);
                // The scale is 2 / 2^|offset|: the centre moves 2·distance, its direct neighbours
                // 1·distance, and the points at ±4 move 0.125·distance.
                float distanceScale = 2.0f / Mathf.Pow(2, Mathf.Abs(pointGroupOffset));

                if (_recomputeNormals)
                {
                    // When enabled, the normal is recomputed from the current, possibly already
                    // moved, position just before the move, so later bumps follow earlier ones.
                    // When disabled, the normals from MakeCircle are used throughout.
                    UpdateNormalAt(idx);
                }

                _points[idx] += _normals[idx] * distance * distanceScale;
            }

            _peaks.Add(target);
        }
    }

    /// <summary>
    /// Sets each recorded centre to the midpoint of its two neighbours, which removes the spike
    /// left by the centre moving twice as far as they do. Peaks are processed in order, so
    /// overlapping bumps see earlier flattening. Normals and debug points are not updated.
    /// </summary>
    private void FlattenPeaks()
    {
        foreach (var peak in _peaks)
        {
            int idx1 = MathExt.Mod(peak - 1, _points.Count);
            int idx2 = MathExt.Mod(peak + 1, _points.Count);
            var point1 = _points[idx1];
            var point2 = _points[idx2];

            _points[peak] = (point1 + point2) / 2f;
        }
    }

    private void InterpolatePoints()
    {
        // Yellow shows the normal tips and cyan shows the undeformed ellipse.
        this.Curve = new Curve(_points)
        {
            Debug = new System.Collections.Generic.Dictionary<Color, List<Vector3>>
            {
                { Color.yellow,  _normalPoints },
                { Color.cyan, _originalPoints }
            }
        };

        // Each segment gets 11 samples at t = 0, 0.1, …, about 1.0. The last sample of a segment
        // lands near the next point, which the next segment also adds at t = 0. With 100 points
        // this adds 1,100 positions. The wrapped i + 1 makes the last segment close the loop.
        int idealMax = 11;
        for (int i = 0; i < _points.Count; ++i)
        {
            var p1 = _points[i];
            var p2 = _points[MathExt.Mod(i + 1, _points.Count)];

            float t = 0f;
            for (int j = 0; j < idealMax; ++j)
            {
                float x = MathExt.LerpSmoothStep(p1.x, p2.x, t);
                float y = MathExt.LerpSmoothStep(p1.y, p2.y, t);

                this.Curve.Add(new Vector3(x, y));
                t += InterpolateStep;
            }
        }
    }

    /// <summary>
    /// In averaging mode, each adjacent edge (dx, dy) is turned to (dy, -dx) and the two results
    /// are averaged. For points ordered by increasing angle, this direction points outward.
    /// Otherwise the normal is (x/rx², y/ry²), the ellipse gradient direction. For example, (25, 0)
    /// with rx = 25 gives (1/25, 0), which normalises to (1, 0).
    /// </summary>
    private void UpdateNormalAt(int idx)
    {
        var target = _points[idx];
        Vector3 normal;

        if (_useAverageNormal)
        {
            int idxPrevious = MathExt.Mod(idx - 1, _points.Count);
            int idxNext = MathExt.Mod(idx + 1, _points.Count);

            var prev = _points[idxPrevious];
            var next = _points[idxNext];

            var pd = target - prev;
            var pdp = new Vector3(pd.y, -pd.x);

            var nd = next - target;
            var ndp = new Vector3(nd.y, -nd.x);

            normal = (pdp + ndp) / 2f;
        }
        else
        {
            normal = new Vector3(target.x / (_radiusX * _radiusX), target.y / (_radiusY * _radiusY));
        }

        normal.Normalize();
        
        _normals[idx] = normal;
        // Normal tip stored for the yellow debug overlay.
        _normalPoints[idx] = normal + target;
    }
}
