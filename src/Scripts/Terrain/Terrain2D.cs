/*
 * Singleton that applies ground removal and pasting to every Terrain2DLayer component on its
 * object. For each layer, GetHoleRadius shrinks the radius by the layer's Order. When the result
 * is large enough and the layer is destructible, a circle from the CollectionManager is clipped
 * into the layer's GroundGrid, as Intersection to remove ground and as Union to add it. Awake
 * finds the collaborators and the layers, so the other methods depend on it.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Terrain 2D
/// </summary>
public class Terrain2D : Singleton<Terrain2D>
{
	private const float RemoveGroundMinRadius = .1f;
	private const float AddGroundMinRadius = .1f;

	public PhysicsMaterial2D PhMat;
	public SoundSet HitSounds;
	public SoundSet ChopSounds;

	private CollectionManager _collectionManager;
	private Terrain2DPainter _terrain2DPainter;

	public float GgEdgeLength = 5;

	public float MsIsoValue = .5f;
	public float MsReductionTolerance = .6f;
	public float MsMinimumArea = 5;

	[SerializeField]
	protected float GroundThickness = 1f;
	[SerializeField]
	protected float GroundMinHoleRadius = .1f;
	public float RayPenetration = .4f;
	
	public Color DefaultHitColor = Color.gray;
	
	public Terrain2DLayer[] Layers { get; private set; }

	private void Awake()
	{
		_collectionManager = Singleton<CollectionManager>.Find();
		_terrain2DPainter = Singleton<Terrain2DPainter>.Find();
		
		Layers = GetComponents<Terrain2DLayer>();
	}

	/// <summary>
	/// Initializes all layers
	/// </summary>
	public void Initialize()
	{
		for (int i = 0; i < Layers.Length; i++)
		{
			var layer = Layers[i];
			if (!layer.Initialize())
				Debug.LogError("Error while initializing layer " + i);
		}
	}

	/// <summary>
	/// Rebuilds all layers
	/// </summary>
	[ContextMenu("Rebuild")]
	public void Rebuild()
	{
		foreach (var layer in Layers)
			layer.Rebuild();
	}

	/// <summary>
	/// Gets radius to remove/paste on GroundGrid
	/// </summary>
	/// <param name="explosionRadius"></param>
	/// <param name="order"></param>
	/// <returns></returns>
	public float GetHoleRadius(float explosionRadius, int order)
	{
		if (order == 0)
			return explosionRadius;

		// Each step of Order costs GroundThickness of radius, whatever the sign of Order; at zero
		// or below, the layer gets no hole.
		var groundRadius = explosionRadius - Mathf.Abs(GroundThickness * order);

		if (groundRadius <= 0)
			return 0;

		// The remaining fraction is eased with a sine: radius 3, thickness 1 and order 1 leave 2,
		// giving an angle of π/3, so the result is 3 · sin(π/3) ≈ 2.6.
		var angle = Mathf.PI * .5f * groundRadius / explosionRadius;

		return explosionRadius * Mathf.Sin(angle);
	}

	/// <summary>
	/// Removes ground on GroundGrid
	/// </summary>
	/// <param name="position"></param>
	/// <param name="radius"></param>
	public void RemoveGround(Vector2 position, float radius, bool blowOffPaint)
	{
		if (radius < RemoveGroundMinRadius)
		{
			Debug.LogWarning("Remove ground radius is too small (radius: " + radius + ")");
			return;
		}

		foreach (var layer in Layers)
		{
			var holeRadius = GetHoleRadius(radius, layer.Order);
			if (holeRadius < RemoveGroundMinRadius)
				continue;

			if (layer.Destructible)
			{
				// Ground.Clip accepts Intersection only with a negative-area operand, and Union
				// only with a positive one, so the last GetCircle argument must yield those signs.
				var polygon = _collectionManager.PolygonCollection.GetCircle(position, holeRadius, true);
				layer.GroundGrid.Clip(polygon, Polygon.Operation.Intersection);
			}
		}

		// Paint is sprayed once over 1.5 times the radius, for example 3 for radius 2, whichever
		// layers were clipped.
		if (blowOffPaint)
			_terrain2DPainter.SprayExplosion(position, radius * 1.5f);
	}

	/// <summary>
	/// Pastes ground on GroundGrid
	/// </summary>
	/// <param name="position"></param>
	/// <param name="radius"></param>
	public void PasteGround(Vector2 position, float radius)
	{
		if (radius < AddGroundMinRadius)
		{
			Debug.LogWarning("Add ground radius is too small (radius: " + radius + ")");
			return;
		}

		foreach (var layer in Layers)
		{
			var holeRadius = GetHoleRadius(radius, layer.Order);
			if (holeRadius < AddGroundMinRadius)
				continue;

			if (layer.Destructible)
			{
				var polygon = _collectionManager.PolygonCollection.GetCircle(position, holeRadius, false);
				layer.GroundGrid.Clip(polygon, Polygon.Operation.Union);
			}
		}
	}

	public Color GetColor(Vector2 position)
	{
		return _terrain2DPainter.GetColor(Layers[0].GroundGrid, position);
	}

	private void OnDrawGizmos()
	{
		// Layers is null until Awake has run.
		if (Layers == null)
			return;

		foreach (var layer in Layers)
			layer.GroundGrid.DrawGizmos();
	}
}
