using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Display and colliders for ground tiles
/// </summary>
public class GroundDisplay : MonoBehaviour
{
	/// <summary>
	/// A pool of displays: active ones match current polygons, disabled ones wait in the queue for
	/// reuse.
	/// </summary>
	private Type _polygonType;
	private readonly List<PolygonDisplay> _activePolygons = new List<PolygonDisplay>();
	private readonly Queue<PolygonDisplay> _disabledPolygons = new Queue<PolygonDisplay>();

	/// <summary>
	/// If this display has any polygons active
	/// </summary>
	public bool HasPolygons
	{
		get { return _activePolygons.Count > 0; }
	}

	public Material GroundMaterial { get; private set; }
	public PhysicsMaterial2D PhysicsMaterial { get; private set; }

	/// <summary>
	/// Initializes this object
	/// </summary>
	/// <param name="colliding"></param>
	/// <param name="groundMat"></param>
	/// <param name="physMat"></param>
	public void Initialize(bool colliding, Material groundMat, PhysicsMaterial2D physMat)
	{
		// Each tile gets its own material copy, so AdjustUV's offset does not change the shared
		// material.
		GroundMaterial = new Material(groundMat) { name = "m" + name};
		PhysicsMaterial = physMat;
		_polygonType = colliding ? typeof(PolygonColliders) : typeof(PolygonDisplay);
	}

	/// <summary>
	/// Adjusts the material's uv position and scale
	/// </summary>
	/// <param name="position"></param>
	/// <param name="edgeLength"></param>
	public void AdjustUV(Vector2 position, float edgeLength)
	{
		// Example: edgeLength 5, position (10,5) gives scale 0.2 and offset (-2,-1). The world uv
		// (10,5) then maps to (0,0), so the texture repeats once per tile.
		var scale = 1f / edgeLength;

		GroundMaterial.mainTextureOffset = -position * scale;
		GroundMaterial.mainTextureScale = new Vector2(scale, scale);
	}

	/// <summary>
	/// Adjust polygon displays to given polygons
	/// </summary>
	/// <param name="polygons"></param>
	public void SetPolygons(List<Polygon> polygons)
	{
		// Works on a copy so the removals below leave the caller's list intact.
		polygons = new List<Polygon>(polygons);

		for (int i = 0; i < _activePolygons.Count; )
		{
			var display = _activePolygons[i];
			// A display keeps its polygon when the polygon is still in the list. Each match
			// removes one entry, so duplicates get separate displays.
			var index = polygons.IndexOf(display.Polygon);

			if (index < 0)
			{
				display.gameObject.SetActive(false);
				_activePolygons.RemoveAt(i);
				_disabledPolygons.Enqueue(display);
			}
			else
			{
				polygons.RemoveAt(index);
				i++;
			}
		}

		foreach (var polygon in polygons)
		{
			_activePolygons.Add(DequeuePolygonDisplay(polygon));
		}
	}

	private PolygonDisplay DequeuePolygonDisplay(Polygon polygon)
	{
		PolygonDisplay result;
		bool fromDisabled = _disabledPolygons.Count > 0;

		if (fromDisabled)
			result = _disabledPolygons.Dequeue();
		else
		{
			var gameObject = new GameObject("Polygon", _polygonType);

			gameObject.transform.parent = transform;
			// Mesh vertices are world coordinates, so x and y stay at the origin.
			gameObject.transform.position = new Vector3(0, 0, transform.position.z); // match this object's height/z

			result = gameObject.GetComponent<PolygonDisplay>();

			result.Material = GroundMaterial;
			result.IsStatic = this.gameObject.isStatic;

			var collidingComponent = gameObject.GetComponent<PolygonColliders>();
			if (collidingComponent)
				collidingComponent.PhysicsMaterial = PhysicsMaterial;
		}

		result.Polygon = polygon;
		if (fromDisabled)
			result.gameObject.SetActive(true); // active after assigning polygon, helps to discard intermittent fixes

		return result;
	}
}
