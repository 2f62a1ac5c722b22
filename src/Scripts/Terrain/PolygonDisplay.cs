/*
 * Draws one Polygon as a mesh on this object. Assigning a different Polygon calls the virtual
 * OnPolygon, which subclasses extend. Material and IsStatic push new values to the renderer and
 * game objects only when they change. Awake caches the renderer and filter that the setters rely
 * on.
 */
using UnityEngine;

/// <summary>
/// Displays a polygon with a mesh, adjusts the polygon, when needed
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class PolygonDisplay : MonoBehaviour
{
	private Polygon _polygon;
	private Material _material;
	private bool _isStatic;

	private MeshRenderer _meshRenderer;
	private MeshFilter _meshFilter;

	/// <summary>
	/// Reference to the current polygon
	/// </summary>
	public Polygon Polygon
	{
		get { return _polygon; }
		set
		{
			// Compares references, so a polygon edited in place and reassigned is not redrawn.
			if (_polygon == value)
				return;

			_polygon = value;
			OnPolygon(_polygon);
		}
	}

	/// <summary>
	/// Material to be applied to the mesh
	/// </summary>
	public Material Material
	{
		get { return _material; }
		set
		{
			if (_material == value)
				return;

			_material = value;
			_meshRenderer.material = _material;
		}
	}

	/// <summary>
	/// static flag
	/// </summary>
	public bool IsStatic
	{
		get { return _isStatic; }
		set
		{
			if (_isStatic == value)
				return;

			_isStatic = value;
			this.gameObject.isStatic = value;

			var childCount = this.transform.childCount;
			// Reaches direct children only, such as the collider objects that PolygonColliders
			// adds.
			for (int i = 0; i < childCount; i++)
				this.transform.GetChild(i).gameObject.isStatic = value;
		}
	}

	protected virtual void Awake()
	{
		_meshRenderer = GetComponent<MeshRenderer>();
		_meshFilter = GetComponent<MeshFilter>();
	}

	protected virtual void OnPolygon(Polygon polygon)
	{
		SetMesh(polygon);
	}

	private void SetMesh(Polygon polygon)
	{
		var vertices = new Vector3[polygon.Length];
		for (int i = 0; i < vertices.Length; i++)
			vertices[i] = polygon[i];

		var triangles = EarClipping.Triangulate(polygon);

		// The UVs are the vertex positions themselves; the material's texture offset and scale map
		// them to the texture.
		var mesh = new Mesh
		{
			vertices = vertices,
			triangles = triangles,
			uv = polygon.Vertices
		};

		mesh.RecalculateNormals();
		mesh.RecalculateBounds();

		// Destroys the previous mesh so that each rebuild does not leave the old one behind.
		if (_meshFilter.sharedMesh)
			Destroy(_meshFilter.sharedMesh);
		_meshFilter.mesh = mesh;
	}
}
