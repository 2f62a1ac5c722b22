/*
 * Builds circle polygons whose segment count grows with the radius.
 */
using UnityEngine;

public class PolygonCollection : MonoBehaviour
{
  #region Protected

  [SerializeField] protected int CircleSegmentsMin = 10;
  [SerializeField] protected float CircleSegmentsIncrease = 1;

  #endregion

  #region Functions

  void Awake()
  {
  }

  #endregion

  #region Public

  public Polygon GetCircle(Vector2 position, float radius, bool inverted)
  {
    // With defaults, segments = round(10 + radius * 1), so radius 5 gives 15 and radius 0 still
    // gives 10.
    var segments = Mathf.RoundToInt(CircleSegmentsMin + radius * CircleSegmentsIncrease);
    return PolygonFactory.Circle(position, radius, segments, inverted);
  }

  #endregion
}
