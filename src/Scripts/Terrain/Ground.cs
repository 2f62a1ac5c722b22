/*
 * Holds the polygons of one square cell of a GroundGrid and keeps its GroundDisplay in step with
 * them. Initialize crops the input to the cell, shows it and snapshots the list, which Rebuild
 * restores. Clip sends the operand to RemoveGround or AddGround and stores the outcome through the
 * Polygons setter, which drops invalid or tiny polygons and refreshes the display. Initialize must
 * run before Clip or Rebuild, as both use the list and display it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Math = System.Math;

/// <summary>
/// Class containing the polygons and mesh of a tile
/// </summary>
public class Ground
{
	/// <summary>
	/// Reference to the grid this ground tile belongs to
	/// </summary>
	public readonly GroundGrid GroundGrid;

	/// <summary>
	/// The grid's bounding box on the world coordinates
	/// </summary>
	public readonly Rect GroundRect;

	/// <summary>
	/// Clip area matching the ground's rect
	/// </summary>
	public readonly Polygon CropClip;

	private List<Polygon> _polygons;
	/// <summary>
	/// Copy of the list taken at the end of Initialize; Rebuild copies it back into _polygons.
	/// </summary>
	private List<Polygon> _polygonsBackup;

	/// <summary>
	/// Constructor - initializes the polygons and ground's rect
	/// </summary>
	/// <param name="groundGrid"></param>
	/// <param name="groundRect"></param>
	public Ground(GroundGrid groundGrid, Rect groundRect)
	{
		GroundGrid = groundGrid;
		GroundRect = groundRect;
		CropClip = PolygonFactory.Rectangle(GroundRect, false);
	}

	public List<Polygon> Polygons
	{
		get { return _polygons; }
		private set
		{
			_polygons = Filter(value);

			if (Debug.isDebugBuild && _polygons.HasDuplicates())
				Debug.LogWarning("Duplicates detected");

			// False while GroundDisplay is still null, as during the assignment in Initialize,
			// which then calls SetPolygons itself.
			if (GroundDisplay)
				GroundDisplay.SetPolygons(_polygons);
		}
	}

	/// <summary>
	/// Reference to this ground's display component
	/// </summary>
	public GroundDisplay GroundDisplay { get; private set; }

	/// <summary>
	/// Initialize the ground, crop the given polygons to its rect and assign them to the display
	/// </summary>
	/// <param name="groundDisplay"></param>
	/// <param name="polygons"></param>
	public void Initialize(GroundDisplay groundDisplay, List<Polygon> polygons)
	{
		Polygons = Crop(polygons);

		GroundDisplay = groundDisplay;
		GroundDisplay.SetPolygons(_polygons);
		GroundDisplay.AdjustUV(GroundRect.position, GroundGrid.EdgeLength);

		_polygonsBackup = new List<Polygon>(_polygons);
	}

	public void Rebuild()
	{
		// Assigns the field directly, skipping the setter, because the snapshot was already
		// filtered when taken.
		_polygons = new List<Polygon>(_polygonsBackup);
		GroundDisplay.SetPolygons(_polygons);
	}

	private List<Polygon> Filter(List<Polygon> polygons)
	{
		// The index advances only when a polygon is kept, since RemoveAt shifts later entries into
		// slot i.
		for (int i = 0; i < polygons.Count; )
		{
			var polygon = polygons[i];

			polygon.CleanFix(.0001f);
			// Area is signed, so its magnitude is compared: with MinArea .05 a 0.2 by 0.2 square
			// (area 0.04) is dropped whatever its sign.
			if (!polygon.IsValid || Mathf.Abs(polygon.Area) < MinArea)
				polygons.RemoveAt(i);
			else
				i++;
		}

		return polygons;
	}

	private List<Polygon> Crop(List<Polygon> polygons)
	{
		var result = new List<Polygon>();

		foreach (var polygon in polygons)
		{
			// A polygon whose bounds lie inside the cell's bounds is kept as it is; any other is
			// replaced by the pieces of its intersection with the cell.
			if (CropClip.BoundingRect.Contains(polygon.BoundingRect))
				result.Add(polygon);
			else
				result.AddRange(Polygon.Clipping(polygon, CropClip, Polygon.Operation.Intersection, Debug.isDebugBuild ? Terrain2DDebugger.Find() : null));
		}

		return result;
	}

	private const float MinArea = .05f;

	/// <summary>
	/// Clip polygons with given polygon, to union or intersect overlapping holes
	/// </summary>
	/// <param name="operand"></param>
	/// <param name="operation"></param>
	public void Clip(Polygon operand, Polygon.Operation operation)
	{
		// AddGround throws before the setter runs, so on failure the polygons stay unchanged.
		try
		{
			// A negative-area operand removes ground with Intersection, and a positive-area one
			// adds ground with Union; any other pairing only logs a warning.
			if (operation == Polygon.Operation.Intersection && operand.Area < 0)
				Polygons = RemoveGround(operand, operation);
			else if (operation == Polygon.Operation.Union && operand.Area > 0)
				Polygons = AddGround(operand, operation);
			else
				Debug.LogWarning("Unsupported operation (use Intersection or Union)");
		}
		catch (UnityException e)
		{
			Debug.LogException(e);

			if (Debug.isDebugBuild)
				Terrain2DDebugger.FailureDetected = true;
		}
	}

	private List<Polygon> RemoveGround(Polygon operand, Polygon.Operation operation)
	{
		var result = new List<Polygon>();

		foreach (var polygon in _polygons)
		{
			var clipped = Polygon.Clipping(polygon, operand, operation, Debug.isDebugBuild ? Terrain2DDebugger.Find() : null);

			// If any piece comes back with negative area, this polygon's pieces go through
			// FlattenPolygons.Flatten.
			if (clipped.Any(p => p.Area < 0))
				clipped = FlattenPolygons.Flatten(clipped);

			result.AddRange(clipped);
		}

		return result;
	}

	private List<Polygon> AddGround(Polygon operand, Polygon.Operation operation)
	{
		var result = new List<Polygon>();
		var intersections = new List<int>();
		var mirrorPolygons = new List<Polygon>();

		for (int i = 0; i < _polygons.Count; i++)
		{
			var polygon = _polygons[i];
			var clipped = Filter(Polygon.Clipping(polygon, operand, operation, Debug.isDebugBuild ? Terrain2DDebugger.Find() : null));

			for (int j = 0; j < clipped.Count; )
			{
				var clip = clipped[j];

				// Negative-area pieces are set aside and, if any merge happened, appended to the
				// result and flattened with it at the end.
				if (clip.Area < 0)
				{
					mirrorPolygons.Add(clip);
					clipped.RemoveAt(j);
				}
				else
					j++;
			}

			// One positive piece means the polygon and operand merged; its index in result is
			// recorded for the merge loop below.
			if (clipped.Count == 1)
			{
				intersections.Add(result.Count);
				result.Add(clipped[0]);
			}
			else if (clipped.Count == 2) // no intersection, keep the original polygon
				result.Add(polygon);
			else
				throw new UnityException("Operation (1), bad clipped count - " + clipped.Count);
		}

		if (intersections.Count > 0)
		{
			// Unions the first recorded piece with the last and removes the last; indices were
			// recorded in ascending order, so removing the highest shifts none of the others. With
			// [0, 2, 3]: 0 absorbs 3, then 2, leaving [0].
			while (intersections.Count > 1)
			{
				var first = intersections.First();
				var last = intersections.Last();
				var clipped = Filter(Polygon.Clipping(result[first], result[last], operation, Debug.isDebugBuild ? Terrain2DDebugger.Find() : null));

				for (int j = 0; j < clipped.Count; )
				{
					var clip = clipped[j];

					if (clip.Area < 0)
					{
						mirrorPolygons.Add(clip);
						clipped.RemoveAt(j);
					}
					else
						j++;
				}

				Polygon clippedPolygon;
				if (clipped.Count == 1) clippedPolygon = clipped[0];
				else if (clipped.Count > 1) clippedPolygon = clipped.Aggregate<Polygon>((max, c) => max == null || c.Area > max.Area ? c : max);
				else throw new UnityException("Operation (2), bad clipped count - " + clipped.Count);

				result[first] = clippedPolygon;
				result.RemoveAt(last);

				intersections.RemoveAt(intersections.Count - 1);
			}

			if (mirrorPolygons.Count > 0)
			{
				result.AddRange(mirrorPolygons);
				result = FlattenPolygons.Flatten(result);
			}
		}
		else
			result.Add(operand);

		// Cropped again, since the union can reach past the cell.
		return Crop(result);
	}

	public void DrawGizmos()
	{
		if (_polygons == null)
			return;

		var alpha = new Color(.5f, .5f, .5f, 1f);
		// Multiplying by alpha halves RGB and keeps alpha at 1; overlap stays full red for
		// polygons that share a bounding rect with another.
		var primaryGreen = Color.green * alpha;
		var primaryRed = Color.red * alpha;
		var overlap = Color.red;

		foreach (var polygon in _polygons)
		{
			if (_polygons.Any(p => p != polygon && p.BoundingRect == polygon.BoundingRect))
				GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = overlap;
			else if (polygon.Area > 0)
				GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = primaryGreen;
			else
				GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = primaryRed;

			GizmosExt.DrawPolygon(polygon);
		}
	}
}
