using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Grid containing grounds, with methods to aid clipping
/// </summary>
public class GroundGrid
{
	/// <summary>
	/// If the grid's grounds are colliding (using sharedPhysicsMaterial)
	/// </summary>
	public readonly bool Colliding;

	/// <summary>
	/// Edge length of the grid
	/// </summary>
	public readonly float EdgeLength;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="colliding"></param>
	/// <param name="edgeLength"></param>
	public GroundGrid(bool colliding, float edgeLength = 1)
	{
		Colliding = colliding;

		EdgeLength = edgeLength;
	}

	/// <summary>
	/// Grounds
	/// </summary>
	public Ground[,] Grounds { get; private set; }

	/// <summary>
	/// Grid's rect
	/// </summary>
	public IntRect GridRect { get; private set; }

	/// <summary>
	/// Initialize grounds, apply given system map
	/// </summary>
	/// <param name="container"></param>
	/// <param name="groundMat"></param>
	/// <param name="physMat"></param>
	/// <param name="polygons"></param>
	public void Initialize(Transform container, Material groundMat, PhysicsMaterial2D physMat, List<Polygon> polygons)
	{
		// Flattened once. Every ground receives the whole list and crops it to its own rect.
		var flatten = FlattenPolygons.Flatten(polygons);
		// The grid covers the polygons' bounds, snapped outward to whole cells.
		GridRect = GetGridRect(flatten.GetBounds());
		Grounds = CreateGrounds(GridRect);

		// Array indices are relative to the grid: cell i maps to column i + GridRect.X.
		for (int i = 0; i < GridRect.Width; i++)
		{
			for (int j = 0; j < GridRect.Height; j++)
			{
				var ground = Grounds[i, j];

				var groundDisplay = CreateGroundDisplay(i, j, container, groundMat, physMat);

				ground.Initialize(groundDisplay, flatten);
			}
		}
	}

	/// <summary>
	/// Rebuild grounds to start state
	/// </summary>
	public void Rebuild()
	{
		var grounds = Grounds;
		var width = grounds.GetLength(0);
		var height = grounds.GetLength(1);

		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				var ground = grounds[i, j];
				ground.Rebuild();
			}
		}
	}

	/// <summary>
	/// Clip all grounds of the grid, matching the bounding boxes, with the given polygon,
	/// using the specified operation
	/// </summary>
	/// <param name="operand"></param>
	/// <param name="operation"></param>
	public void Clip(Polygon operand, Polygon.Operation operation)
	{
		// The operand's cell range is intersected with the grid, then shifted into array indices.
		var bounds = GetGridRect(operand.BoundingRect);

		IntRect intersection;
		if (!IntRect.Intersect(GridRect, bounds, out intersection))
			return;

		intersection.X -= GridRect.X;
		intersection.Y -= GridRect.Y;

		for (int x = intersection.X; x < intersection.MaxX; x++)
		{
			for (int y = intersection.Y; y < intersection.MaxY; y++)
			{
				Grounds[x, y].Clip(operand, operation);
			}
		}
	}

	/// <summary>
	/// Iterates through ground section
	/// </summary>
	/// <param name="bounds"></param>
	/// <param name="changeGround"></param>
	public void Iterate(Rect bounds, System.Action<Ground> changeGround)
	{
		var box = GetGridRect(bounds);

		IntRect intersection;
		if (!IntRect.Intersect(GridRect, box, out intersection))
			return;

		intersection.X -= GridRect.X;
		intersection.Y -= GridRect.Y;

		for (int x = intersection.X; x < intersection.MaxX; x++)
			for (int y = intersection.Y; y < intersection.MaxY; y++)
				changeGround.Invoke(Grounds[x, y]);
	}

	/// <summary>
	/// Calculates a rect with the grid's bounds for given rect (position, size)
	/// </summary>
	/// <param name="bounds"></param>
	/// <returns></returns>
	public IntRect GetGridRect(Rect bounds)
	{
		IntRect result = default(IntRect);
		// Example: EdgeLength 5, xMin 7, xMax 12 gives X = 1 and Width = 3 - 1 = 2, covering
		// 5..15. With xMax exactly 10, Width is 1, so no extra cell is added.
		result.X = Mathf.FloorToInt(bounds.xMin / EdgeLength);
		result.Y = Mathf.FloorToInt(bounds.yMin / EdgeLength);
		result.Width = Mathf.CeilToInt(bounds.xMax / EdgeLength) - result.X;
		result.Height = Mathf.CeilToInt(bounds.yMax / EdgeLength) - result.Y;

		return result;
	}

	private Ground[,] CreateGrounds(IntRect intRect)
	{
		var result = new Ground[intRect.Width, intRect.Height];

		for (int x = 0; x < intRect.Width; x++)
		{
			for (int y = 0; y < intRect.Height; y++)
			{
				result[x, y] = CreateGround(x + intRect.X, y + intRect.Y);
			}
		}

		return result;
	}

	private Ground CreateGround(int x, int y)
	{
		// The rect is in world units; x and y are absolute cell coordinates.
		var groundRect = new Rect(x * EdgeLength, y * EdgeLength, EdgeLength, EdgeLength);
		return new Ground(this, groundRect);
	}

	private GroundDisplay CreateGroundDisplay(int x, int y, Transform container, Material groundMat, PhysicsMaterial2D physMat)
	{
		var gameObject = new GameObject("Ground_" + x + "_" + y, typeof(GroundDisplay));

		gameObject.transform.parent = container;
		gameObject.transform.localPosition = Vector3.zero;
		// Ground objects inherit the container's static flag, which PolygonDisplay.IsStatic then
		// copies to polygons.
		gameObject.isStatic = container.gameObject.isStatic;

		var groundDisplay = gameObject.GetComponent<GroundDisplay>();
		groundDisplay.Initialize(Colliding, groundMat, physMat);

		return groundDisplay;
	}

	public void DrawGizmos()
	{
		GizmosExt.PrimaryColor = Color.black;
		GizmosExt.DrawGrid(GridRect, EdgeLength);

		if (Grounds == null)
			return;

		var grounds = Grounds;
		var width = grounds.GetLength(0);
		var height = grounds.GetLength(1);

		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				var ground = grounds[i, j];
				ground.DrawGizmos();
			}
		}
	}
}
