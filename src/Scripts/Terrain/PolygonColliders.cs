/*
 * Extends PolygonDisplay with two child colliders created in Awake: a PolygonCollider2D on the
 * "Terrain Overlap" layer and an EdgeCollider2D on the "Terrain Raycast" layer. Each new polygon
 * rebuilds the mesh through the base class, then feeds its vertices to both colliders.
 */
using UnityEngine;

/// <summary>
/// Creates and display polygon colliders, in addition to a mesh, for terrain grounds
/// </summary>
public class PolygonColliders : PolygonDisplay
{
	private PhysicsMaterial2D _physicsMaterial;
	private PolygonCollider2D _polygonCollider;
	private EdgeCollider2D _edgeCollider;

	/// <summary>
	/// Physics material to be applied on polygon colliders
	/// </summary>
	public PhysicsMaterial2D PhysicsMaterial
	{
		get { return _physicsMaterial; }
		set
		{
			// The material reaches only the polygon collider, and the setter expects Awake to have
			// created it.
			if (_physicsMaterial == value)
				return;

			_physicsMaterial = value;
			_polygonCollider.sharedMaterial = _physicsMaterial;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		var name = "Terrain Overlap";
		var gameObject = new GameObject(name, typeof(PolygonCollider2D));

		_polygonCollider = gameObject.GetComponent<PolygonCollider2D>();
		gameObject.layer = LayerMask.NameToLayer(name);
		gameObject.transform.parent = transform;
		gameObject.transform.localPosition = Vector3.zero;

		name = "Terrain Raycast";
		gameObject = new GameObject(name, typeof(EdgeCollider2D));

		_edgeCollider = gameObject.GetComponent<EdgeCollider2D>();
		gameObject.layer = LayerMask.NameToLayer(name);
		gameObject.transform.parent = transform;
		gameObject.transform.localPosition = Vector3.zero;
	}

	protected override void OnPolygon(Polygon polygon)
	{
		base.OnPolygon(polygon);

		_polygonCollider.points = polygon.Vertices;

		var length = polygon.Vertices.Length;
		var edgeVerts = new Vector2[length + 1];
		System.Array.Copy(polygon.Vertices, edgeVerts, length);
		// The edge collider does not close its outline by itself, so the first vertex is repeated:
		// a triangle gives four edge points.
		edgeVerts[length] = polygon.Vertices[0];

		_edgeCollider.points = edgeVerts;
	}
}
