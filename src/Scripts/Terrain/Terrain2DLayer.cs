using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One layer of the terrain: its ground is traced from a source texture (one pixel a world unit, from the
/// terrain's position) and kept in a <see cref="GroundGrid"/>. Order 0 is the playable layer, the one that collides.
/// </summary>
[RequireComponent(typeof(Terrain2D))]
public class Terrain2DLayer : MonoBehaviour
{
	[SerializeField] protected Texture2D Source;
	[SerializeField] protected Material GroundMaterial;
	[SerializeField] protected int LayerOrder;
	[SerializeField] protected bool IsDestructible = true;

	public int Order
	{
		get { return LayerOrder; }
	}

	public bool Destructible
	{
		get { return IsDestructible; }
	}

	public GroundGrid GroundGrid { get; private set; }

	/// <summary>
	/// Traces the source into polygons and builds the ground grid; false if nothing was traced
	/// </summary>
	public bool Initialize()
	{
		var terrain = GetComponent<Terrain2D>();
		var offset = (Vector2)transform.position;
		var polygons = new List<Polygon>();

		foreach (var traced in MarchingSquares.FindPolygons(Source, terrain.MsIsoValue))
		{
			var vertices = RamerDouglasPeucker.Reduction(traced.Vertices, terrain.MsReductionTolerance) ?? traced.Vertices;
			var polygon = new Polygon(vertices.Select(v => v + offset).ToArray());
			if (Mathf.Abs(polygon.Area) >= terrain.MsMinimumArea)
				polygons.Add(polygon);
		}

		if (polygons.Count == 0)
			return false;

		var container = new GameObject("Terrain Layer " + Order).transform;
		container.parent = transform;
		container.localPosition = new Vector3(0, 0, Order);

		GroundGrid = new GroundGrid(Order == 0, terrain.GgEdgeLength);
		GroundGrid.Initialize(container, GroundMaterial, terrain.PhMat, polygons);
		return true;
	}

	/// <summary>
	/// Rebuilds the ground to its start state
	/// </summary>
	[ContextMenu("Rebuild")]
	public void Rebuild()
	{
		GroundGrid.Rebuild();
	}
}
