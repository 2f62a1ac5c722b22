/*
 * Paints colour discs onto each ground cell's own paint texture and samples the painted colour
 * back. Spray visits, in every layer that has grounds, the cells that overlap the disc's bounding
 * square. Paint creates a cell's texture on first use, sized from the cell width, and writes the
 * pixels whose centres fall inside the circle. GetColor blends the cell material's colour with the
 * paint texel by the texel's alpha.
 */
using UnityEngine;

/// <summary>
/// Paints decals (scorch, holes, blood) onto the ground cells' materials, and reads the ground's colour back.
/// Each painted cell's material holds a paint texture over the cell.
/// </summary>
public class Terrain2DPainter : Singleton<Terrain2DPainter>
{
	private const string PaintTexture = "_PaintTex";

	/// <summary>
	/// Paint texels per world unit: a cell 8 units wide gets a 32 by 32 texture.
	/// </summary>
	[SerializeField] protected int PixelsPerUnit = 4;
	[SerializeField] protected Color ExplosionColor = new Color(0.15f, 0.12f, 0.1f, 0.8f);
	[SerializeField] protected Color PerforationColor = new Color(0.2f, 0.16f, 0.12f, 0.6f);
	[SerializeField] protected Color BloodColor = new Color(0.55f, 0.0f, 0.0f, 0.9f);

	private Terrain2D _terrain2D;

	private void Awake()
	{
		_terrain2D = Singleton<Terrain2D>.Find();
	}

	public void SprayExplosion(Vector2 position, float radius)
	{
		Spray(position, radius, ExplosionColor);
	}

	public void SprayPerforation(Vector2 position, float radius)
	{
		Spray(position, radius, PerforationColor);
	}

	public void SprayBlood(Vector2 position, float radius)
	{
		Spray(position, radius, BloodColor);
	}

	/// <summary>
	/// The ground's colour at a point: its material's, under the paint there
	/// </summary>
	public Color GetColor(GroundGrid groundGrid, Vector2 position)
	{
		var color = _terrain2D.DefaultHitColor;
		if (groundGrid == null)
			return color;

		// A 0.02-wide box finds the cells around the point. Each cell whose rect contains the
		// point overwrites the colour, so on a shared border the last cell visited wins.
		groundGrid.Iterate(new Rect(position - 0.01f * Vector2.one, 0.02f * Vector2.one), ground =>
		{
			if (!ground.GroundRect.Contains(position))
				return;

			var material = ground.GroundDisplay.GroundMaterial;
			color = material.color;
			var texture = (Texture2D)material.GetTexture(PaintTexture);
			if (texture == null)
				return;

			var pixel = ToPixel(ground, position);
			var paint = texture.GetPixel(pixel.x, pixel.y);
			// The paint alpha sets the blend and the material's alpha is kept: a paint alpha of
			// 0.8 gives 80 percent paint colour.
			color = Color.Lerp(color, new Color(paint.r, paint.g, paint.b, color.a), paint.a);
		});
		return color;
	}

	private void Spray(Vector2 position, float radius, Color color)
	{
		foreach (var layer in _terrain2D.Layers)
		{
			if (layer.GroundGrid == null || layer.GroundGrid.Grounds == null)
				continue;

			layer.GroundGrid.Iterate(new Rect(position - radius * Vector2.one, 2 * radius * Vector2.one),
				ground => Paint(ground, position, radius, color));
		}
	}

	private void Paint(Ground ground, Vector2 position, float radius, Color color)
	{
		var display = ground.GroundDisplay;
		if (!display || !display.HasPolygons)
			return;

		var texture = (Texture2D)display.GroundMaterial.GetTexture(PaintTexture);
		if (texture == null)
		{
			var size = Mathf.CeilToInt(ground.GroundRect.width * PixelsPerUnit);
			texture = new Texture2D(size, size);
			// Fills the new texture with transparent black, the default Color, so unpainted texels
			// leave the material colour unchanged.
			texture.SetPixels(new Color[size * size]);
			display.GroundMaterial.SetTexture(PaintTexture, texture);
		}

		var min = ToPixel(ground, position - radius * Vector2.one);
		var max = ToPixel(ground, position + radius * Vector2.one);
		for (var x = Mathf.Max(0, min.x); x <= Mathf.Min(texture.width - 1, max.x); x++)
		{
			for (var y = Mathf.Max(0, min.y); y <= Mathf.Min(texture.height - 1, max.y); y++)
			{
				var world = ground.GroundRect.position + (new Vector2(x, y) + 0.5f * Vector2.one) / PixelsPerUnit;
				if ((world - position).sqrMagnitude > radius * radius)
					continue;

				var old = texture.GetPixel(x, y);
				// The newest colour replaces the texel's colour, but alpha only grows. Blood at
				// 0.9 over scorch at 0.8 keeps 0.9, and scorch sprayed later turns the texel
				// scorch-coloured, still at 0.9.
				texture.SetPixel(x, y, new Color(color.r, color.g, color.b, Mathf.Max(old.a, color.a)));
			}
		}
		texture.Apply();
	}

	private IntVector2 ToPixel(Ground ground, Vector2 position)
	{
		var local = (position - ground.GroundRect.position) * PixelsPerUnit;
		return new IntVector2 { x = Mathf.FloorToInt(local.x), y = Mathf.FloorToInt(local.y) };
	}
}
