/*
 * Builds a table from input kinds to icon descriptions once in Awake, then paints one of them onto
 * a set of UI parts when asked. Three add passes fill _configs. Each Add helper packs
 * inspector-set shapes, font sizes, colors and arrow settings into a ButtonConfig. The public
 * UpdateWidget resolves an InputType, falling back to the InputType.None entry. The private
 * overload then resets the parts, sizes them, sets the background, and turns on text and arrows
 * only as the entry asks. UpdateWidget depends on Awake having filled _configs first, because the
 * field is null until then.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KeyIconConfig : Singleton<KeyIconConfig>
{
	[SerializeField] Font _font;
	/// <summary>
	/// Assigned only to arrow images; the background and text keep whatever material they already
	/// have.
	/// </summary>
	[SerializeField] Material _hudMaterial;

	/// <summary>
	/// Text and arrows use _colorLight when the shape has DarkBackground set, and _colorDark
	/// otherwise, so labels contrast with the sprite.
	/// </summary>
	[SerializeField] Color _colorLight = Color.white;
	[SerializeField] Color _colorDark = new Color(0.27058825f, 0.27058825f, 0.27058825f);

	/// <summary>
	/// Each size is copied into ButtonConfig.TextSize by the AddAll methods; _fontSizePad is also
	/// fixed for every axis entry in AddAxisPad.
	/// </summary>
	[SerializeField] int _fontSizeLetter = 28;
	[SerializeField] int _fontSizeNumPad = 24;
	[SerializeField] int _fontSizeModifiers = 24;
	[SerializeField] int _fontSizeTab = 24;
	[SerializeField] int _fontSizeEnter = 24;
	[SerializeField] int _fontSizeBackspace = 20;
	[SerializeField] int _fontSizeInsert = 18;
	[SerializeField] int _fontSizeHome = 14;
	[SerializeField] int _fontSizeDelete = 18;
	[SerializeField] int _fontSizeEnd = 16;
	[SerializeField] int _fontSizePageUpDown = 14;
	[SerializeField] int _fontSizeEscape = 20;
	[SerializeField] int _fontSizeFunction = 20;
	[SerializeField] int _fontSizeNumEnter = 18;
	[SerializeField] int _fontSizePad = 24;
	[SerializeField] int _fontSizeABXY = 40;

	/// <summary>
	/// Tints for the four face buttons, applied as the background color; every other entry passes
	/// no color and gets a white background.
	/// </summary>
	[SerializeField] Color _colorA = new Color(0.25882354f, 0.6784314f, 0.18039216f);
	[SerializeField] Color _colorB = new Color(0.7647059f, 0.12941177f, 0.12941177f);
	[SerializeField] Color _colorX = new Color(0.12941177f, 0.4745098f, 0.7647059f);
	[SerializeField] Color _colorY = new Color(0.7647059f, 0.6431373f, 0.12941177f);

	/// <summary>
	/// Width and Height of the chosen shape become both the container size and, when a
	/// LayoutElement is given, its preferred size.
	/// </summary>
	[SerializeField] ShapeConfig _keySingleWidth;
	[SerializeField] ShapeConfig _keyDoubleWidth;
	[SerializeField] ShapeConfig _keyTripleWidth;
	[SerializeField] ShapeConfig _keySpace;

	[SerializeField] ShapeConfig _padStick;
	[SerializeField] ShapeConfig _padDPad;
	[SerializeField] ShapeConfig _padButton;
	[SerializeField] ShapeConfig _padBumper;
	[SerializeField] ShapeConfig _padTrigger;
	[SerializeField] ShapeConfig _padSystem;

	/// <summary>
	/// Keyboard arrow keys use _arrowCenteredThin, stick, D-pad and axis entries use
	/// _arrowEdgeThin, and Back/Start use _arrowCenteredFull.
	/// </summary>
	[SerializeField] ArrowConfig _arrowCenteredFull;
	[SerializeField] ArrowConfig _arrowCenteredThin;
	[SerializeField] ArrowConfig _arrowEdgeThin;

	[System.Serializable]
	class ShapeConfig
	{
		public Sprite Sprite;
		/// <summary>
		/// Picks the light or dark color for both the label and the arrows drawn on this shape.
		/// </summary>
		public bool DarkBackground;
		public float Width;
		public float Height;
		/// <summary>
		/// The Mirror variants replace these when an entry is mirrored, because only the background
		/// is flipped and the text would otherwise sit on the wrong side.
		/// </summary>
		public TextAnchor TextAlignment = TextAnchor.MiddleCenter;
		public TextAnchor TextAlignmentMirror = TextAnchor.MiddleCenter;
		/// <summary>
		/// Insets the text rect: left/bottom go to offsetMin and right/top are negated into
		/// offsetMax, e.g. left 4, right 10 gives offsetMin.x 4 and offsetMax.x -10.
		/// </summary>
		public RectOffset TextMargin;
		public RectOffset TextMarginMirror;
	}

	[System.Serializable]
	class ArrowConfig
	{
		public Sprite Sprite;
		/// <summary>
		/// Width and Height set the arrow rect size directly through SetSizeWithCurrentAnchors.
		/// </summary>
		public float Width = 12;
		public float Height = 16.25f;
		/// <summary>
		/// Scale and Pivot are copied onto the arrow's RectTransform unchanged.
		/// </summary>
		public Vector3 Scale = Vector3.one;
		public Vector2 Pivot = Vector2.zero;
	}

	/// <summary>
	/// Runtime-only description of one input's icon, built in Awake and never serialized.
	/// </summary>
	class ButtonConfig
	{
		public ShapeConfig Shape;
		public bool Mirrored;
		/// <summary>
		/// Null means the background is drawn white.
		/// </summary>
		public Color? Color;

		/// <summary>
		/// Null or empty text leaves the label hidden.
		/// </summary>
		public string Text;
		public bool TextBold;
		public int TextSize;

		public EnabledArrows Arrows;
		public ArrowConfig ArrowConfig;
	}
	/// <summary>
	/// Bits combine, so an axis entry can show two arrows, e.g. Left | Right is 3.
	/// </summary>
	[System.Flags]
	enum EnabledArrows
	{
		Left = 1 << 0,
		Right = 1 << 1,
		Up = 1 << 2,
		Down = 1 << 3,
	}

	/// <summary>
	/// Every field is dereferenced without a null check by ResetWidget and UpdateWidget, so all of
	/// them must be assigned.
	/// </summary>
	[System.Serializable]
	public class WidgetParts
	{
		public RectTransform Container;
		public Image Background;
		public Text Text;
		public Image DownArrow;
		public Image UpArrow;
		public Image LeftArrow;
		public Image RightArrow;
	}

	/// <summary>
	/// Null until Awake. Dictionary.Add throws on a duplicate key, so each InputType may be
	/// registered only once across the three add passes.
	/// </summary>
	Dictionary<InputType, ButtonConfig> _configs;

	/// <summary>
	/// Unknown inputs fall back to the InputType.None entry, a single-width "?" key, so a missing
	/// registration still shows an icon.
	/// </summary>
	public void UpdateWidget(WidgetParts parts, LayoutElement layout, InputType button)
	{
		ButtonConfig config;
		if (!_configs.TryGetValue(button, out config))
			config = _configs[ InputType.None ];

		UpdateWidget(parts, layout, config);
	}
	

	/// <summary>
	/// Shows one arrow only when the entry has an ArrowConfig and the matching flag is set;
	/// otherwise the arrow stays hidden as ResetWidget left it.
	/// </summary>
	void UpdateArrowWidget(ButtonConfig buttonConfig, Image arrow, EnabledArrows kind)
	{
		var config = buttonConfig.ArrowConfig;

		// Example: Arrows = Left | Right (3) and kind = Up (4) gives 3 & 4 = 0, which is not 4, so
		// the Up arrow is skipped.
		if (config == null || (buttonConfig.Arrows & kind) != kind)
			return;

		arrow.gameObject.SetActive(true);
		arrow.sprite = config.Sprite;
		arrow.material = _hudMaterial;
		// Follows the same DarkBackground contrast rule as the label text.
		arrow.color = buttonConfig.Shape.DarkBackground ? _colorLight : _colorDark;
		arrow.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, config.Width);
		arrow.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, config.Height);
		arrow.rectTransform.pivot = config.Pivot;
		arrow.rectTransform.localScale = config.Scale;
	}

	/// <summary>
	/// Hides the label and all four arrows so a reused widget keeps nothing from its previous
	/// input. The background is not reset here because UpdateWidget overwrites its sprite, color
	/// and scale every time.
	/// </summary>
	void ResetWidget(WidgetParts parts)
	{
		parts.Text.text = string.Empty;
		parts.Text.gameObject.SetActive(false);
		parts.DownArrow.gameObject.SetActive(false);
		parts.UpArrow.gameObject.SetActive(false);
		parts.RightArrow.gameObject.SetActive(false);
		parts.LeftArrow.gameObject.SetActive(false);
	}

	void UpdateWidgetText(ButtonConfig config, Text text)
	{
		// Returning early leaves the text hidden and empty from ResetWidget, which is how the
		// space bar and arrow keys end up with no label.
		if (string.IsNullOrEmpty(config.Text))
			return;

		text.gameObject.SetActive(true);
		text.font = _font;
		text.fontSize = config.TextSize;
		text.fontStyle = config.TextBold ? FontStyle.Bold : FontStyle.Normal;
		text.color = config.Shape.DarkBackground ? _colorLight : _colorDark;

		// Mirrored entries take the mirror margins and alignment so the label lines up with the
		// flipped background sprite.
		var m = config.Mirrored ? config.Shape.TextMarginMirror : config.Shape.TextMargin;
		var a = config.Mirrored ? config.Shape.TextAlignmentMirror : config.Shape.TextAlignment;
		text.alignment = a;

		var offsetMin = new Vector2(m.left, m.bottom);
		var offsetMax = new Vector2(m.right, m.top);
		text.rectTransform.offsetMin = offsetMin;
		// offsetMax is measured from the top-right corner, so positive margins are negated to pull
		// that corner inward.
		text.rectTransform.offsetMax = -offsetMax;

		text.text = config.Text;
	}

	/// <summary>
	/// ResetWidget must come first; the later steps only switch parts on, never off.
	/// </summary>
	void UpdateWidget(WidgetParts parts, LayoutElement layout, ButtonConfig config)
	{
		ResetWidget(parts);

		var shape = config.Shape;
		parts.Container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, shape.Width);
		parts.Container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, shape.Height);

		// The LayoutElement is optional; when given, it is set to the shape size so a surrounding
		// layout group reserves the same space.
		if (layout != null)
		{
			layout.preferredHeight = shape.Height;
			layout.preferredWidth = shape.Width;
		}

		parts.Background.sprite = shape.Sprite;
		parts.Background.color = config.Color ?? Color.white;
		// A negative x scale flips only the background horizontally; the label is handled through
		// the mirror alignment and margins instead.
		parts.Background.rectTransform.localScale = new Vector3(config.Mirrored ? -1 : 1, 1, 1);

		UpdateWidgetText(config, parts.Text);

		// Each call tests a single flag, so any combination of the four arrows can be shown.
		UpdateArrowWidget(config, parts.DownArrow, EnabledArrows.Down);
		UpdateArrowWidget(config, parts.UpArrow, EnabledArrows.Up);
		UpdateArrowWidget(config, parts.LeftArrow, EnabledArrows.Left);
		UpdateArrowWidget(config, parts.RightArrow, EnabledArrows.Right);
	}

	/// <summary>
	/// The null check keeps the table from being rebuilt once it exists. Keys are added first, and
	/// that pass registers the InputType.None fallback.
	/// </summary>
	void Awake()
	{
		if (_configs == null)
		{
			_configs = new Dictionary<InputType, ButtonConfig>();
			AddAllKeys();
			AddAllPad();
			AddAllPadAxes();
		}
	}

	/// <summary>
	/// Gamepad buttons: bold label, optional background tint, and optional mirroring, used for
	/// left-side shapes.
	/// </summary>
	void AddPad(ShapeConfig shape, InputType input, string text, int textSize, Color? color = null, bool mirrored = false)
	{
		_configs.Add(input, new ButtonConfig
		{
			Shape = shape,
			Text = text,
			Mirrored = mirrored,
			TextBold = true,
			TextSize = textSize,
			Color = color
		});
	}

	/// <summary>
	/// Shared by the edge and full arrow helpers; it differs from AddPad by carrying arrows and
	/// never setting a color or mirroring.
	/// </summary>
	void AddArrowPad(ShapeConfig shape, InputType input, ArrowConfig arrowConfig, EnabledArrows arrows, string text, int textSize)
	{
		_configs.Add(input, new ButtonConfig
		{
			Shape = shape,
			Arrows = arrows,
			ArrowConfig = arrowConfig,
			Text = text,
			TextSize = textSize,
			TextBold = true
		});
	}

	/// <summary>
	/// The default empty text gives an arrow-only icon, as used for the D-pad.
	/// </summary>
	void AddArrowEdgePad(ShapeConfig shape, InputType input, EnabledArrows arrows, string text = "", int textSize = 0)
	{
		AddArrowPad(shape, input, _arrowEdgeThin, arrows, text, textSize);
	}


	void AddArrowFullPad(ShapeConfig shape, InputType input, EnabledArrows arrows, string text = "", int textSize = 0)
	{
		AddArrowPad(shape, input, _arrowCenteredFull, arrows, text, textSize);
	}

	/// <summary>
	/// Axis entries always use _fontSizePad and the thin edge arrows; callers pass two opposite
	/// flags to show both directions of the axis.
	/// </summary>
	void AddAxisPad(ShapeConfig shape, InputType input, EnabledArrows arrows, string text = "")
	{
		_configs.Add(input, new ButtonConfig
		{
			Shape = shape,
			Text = text,
			TextSize = _fontSizePad,
			ArrowConfig = _arrowEdgeThin,
			TextBold = true,
			Arrows = arrows
		});
	}

	/// <summary>
	/// Keyboard keys: plain, non-bold label, white background and no arrows.
	/// </summary>
	void AddKey(ShapeConfig shape, InputType input, string text, int textSize)
	{
		_configs.Add(input, new ButtonConfig
		{
			Shape = shape,
			Text = text,
			TextSize = textSize
		});
	}

	/// <summary>
	/// No text is set, so only the centered arrow shows on the key.
	/// </summary>
	void AddArrowKey(ShapeConfig shape, InputType input, EnabledArrows arrows)
	{
		_configs.Add(input, new ButtonConfig
		{
			Shape = shape,
			Arrows = arrows,
			ArrowConfig = _arrowCenteredThin,
		});
	}

	void AddAllKeys()
	{
		// This entry is the fallback used by the public UpdateWidget for any unregistered input,
		// so it must stay.
		AddKey(_keySingleWidth, InputType.None, "?", _fontSizeLetter);

		AddKey(_keyTripleWidth, InputType.KeyLeftShift, "L Shift", _fontSizeModifiers);
		AddKey(_keyDoubleWidth, InputType.KeyLeftAlt, "L Alt", _fontSizeModifiers);
		AddKey(_keyDoubleWidth, InputType.KeyLeftCommand, "L Cmd", _fontSizeModifiers);
		AddKey(_keyDoubleWidth, InputType.KeyLeftControl, "L Ctrl", _fontSizeModifiers);

		AddKey(_keyTripleWidth, InputType.KeyRightShift, "R Shift", _fontSizeModifiers);
		AddKey(_keyDoubleWidth, InputType.KeyRightAlt, "R Alt", _fontSizeModifiers);
		AddKey(_keyDoubleWidth, InputType.KeyRightCommand, "R Cmd", _fontSizeModifiers);
		AddKey(_keyDoubleWidth, InputType.KeyRightControl, "R Ctrl", _fontSizeModifiers);

		AddKey(_keySingleWidth, InputType.KeyEscape, "Esc", _fontSizeEscape);
		AddKey(_keySingleWidth, InputType.KeyF1, "F1", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF2, "F2", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF3, "F3", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF4, "F4", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF5, "F5", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF6, "F6", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF7, "F7", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF8, "F8", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF9, "F9", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF10, "F10", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF11, "F11", _fontSizeFunction);
		AddKey(_keySingleWidth, InputType.KeyF12, "F12", _fontSizeFunction);

		AddKey(_keySingleWidth, InputType.Key0, "0", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key1, "1", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key2, "2", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key3, "3", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key4, "4", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key5, "5", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key6, "6", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key7, "7", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key8, "8", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.Key9, "9", _fontSizeLetter);

		AddKey(_keySingleWidth, InputType.KeyA, "A", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyB, "B", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyC, "C", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyD, "D", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyE, "E", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyF, "F", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyG, "G", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyH, "H", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyI, "I", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyJ, "J", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyK, "K", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyL, "L", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyM, "M", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyN, "N", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyO, "O", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyP, "P", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyQ, "Q", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyR, "R", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyS, "S", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyT, "T", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyU, "U", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyV, "V", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyW, "W", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyX, "X", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyY, "Y", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyZ, "Z", _fontSizeLetter);

		AddKey(_keySingleWidth, InputType.KeyBackQuote, "`", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyMinus, "-", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyEquals, "=", _fontSizeLetter);
		AddKey(_keyTripleWidth, InputType.KeyBackspace, "Backspace", _fontSizeBackspace);
		AddKey(_keyDoubleWidth, InputType.KeyTab, "Tab", _fontSizeTab);
		AddKey(_keySingleWidth, InputType.KeyLeftBracket, "[", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyRightBracket, "]", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyBackslash, "\\", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeySemicolon, ";", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyQuote, "'", _fontSizeLetter);
		AddKey(_keyTripleWidth, InputType.KeyEnter, "Enter", _fontSizeEnter);
		AddKey(_keySingleWidth, InputType.KeyComma, ",", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeyPeriod, ".", _fontSizeLetter);
		AddKey(_keySingleWidth, InputType.KeySlash, "/", _fontSizeLetter);

		AddKey(_keySingleWidth, InputType.KeyInsert, "INS", _fontSizeInsert);
		AddKey(_keySingleWidth, InputType.KeyDelete, "DEL", _fontSizeDelete);
		AddKey(_keySingleWidth, InputType.KeyHome, "HOME", _fontSizeHome);
		AddKey(_keySingleWidth, InputType.KeyEnd, "END", _fontSizeEnd);
		// The newline splits the label over two lines to fit a single-width key.
		AddKey(_keySingleWidth, InputType.KeyPageUp, "Page\nUP", _fontSizePageUpDown);
		AddKey(_keySingleWidth, InputType.KeyPageDown, "Page\nDOWN", _fontSizePageUpDown);

		AddKey(_keyDoubleWidth, InputType.KeyKeypad0, "Num0", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad1, "Num1", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad2, "Num2", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad3, "Num3", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad4, "Num4", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad5, "Num5", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad6, "Num6", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad7, "Num7", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad8, "Num8", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypad9, "Num9", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypadDivide, "Num/", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypadMultiply, "Num*", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypadMinus, "Num-", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypadPlus, "Num+", _fontSizeNumPad);
		AddKey(_keyDoubleWidth, InputType.KeyKeypadEnter, "Num\nEnter", _fontSizeNumEnter);
		AddKey(_keyDoubleWidth, InputType.KeyKeypadPeriod, "Num.", _fontSizeNumPad);
		// Empty text with size 0 leaves the space bar as a bare wide shape.
		AddKey(_keySpace, InputType.KeySpace, string.Empty, 0);

		AddArrowKey(_keySingleWidth, InputType.KeyLeftArrow, EnabledArrows.Left);
		AddArrowKey(_keySingleWidth, InputType.KeyRightArrow, EnabledArrows.Right);
		AddArrowKey(_keySingleWidth, InputType.KeyUpArrow, EnabledArrows.Up);
		AddArrowKey(_keySingleWidth, InputType.KeyDownArrow, EnabledArrows.Down);
	}

	void AddAllPad()
	{
		AddPad(_padButton, InputType.PadA, "A", _fontSizeABXY, _colorA);
		AddPad(_padButton, InputType.PadB, "B", _fontSizeABXY, _colorB);
		AddPad(_padButton, InputType.PadX, "X", _fontSizeABXY, _colorX);
		AddPad(_padButton, InputType.PadY, "Y", _fontSizeABXY, _colorY);

		// Left trigger and bumper reuse the right-hand shape and flip it, so only one sprite per
		// shape is needed.
		AddPad(_padTrigger, InputType.PadLeftTrigger, "L", _fontSizePad, mirrored: true);
		AddPad(_padTrigger, InputType.PadRightTrigger, "R", _fontSizePad);

		AddPad(_padBumper, InputType.PadLeftBumper, "L", _fontSizePad, mirrored: true);
		AddPad(_padBumper, InputType.PadRightBumper, "R", _fontSizePad);

		AddPad(_padStick, InputType.PadLeftStick, "L", _fontSizePad);
		AddPad(_padStick, InputType.PadRightStick, "R", _fontSizePad);

		// Stick directions reuse the stick shape with an "L" or "R" label plus one edge arrow to
		// tell the directions apart.
		AddArrowEdgePad(_padStick, InputType.PadLeftStickUp, EnabledArrows.Up, "L", _fontSizePad);
		AddArrowEdgePad(_padStick, InputType.PadLeftStickDown, EnabledArrows.Down, "L", _fontSizePad);
		AddArrowEdgePad(_padStick, InputType.PadLeftStickLeft, EnabledArrows.Left, "L", _fontSizePad);
		AddArrowEdgePad(_padStick, InputType.PadLeftStickRight, EnabledArrows.Right, "L", _fontSizePad);

		AddArrowEdgePad(_padStick, InputType.PadRightStickUp, EnabledArrows.Up, "R", _fontSizePad);
		AddArrowEdgePad(_padStick, InputType.PadRightStickDown, EnabledArrows.Down, "R", _fontSizePad);
		AddArrowEdgePad(_padStick, InputType.PadRightStickLeft, EnabledArrows.Left, "R", _fontSizePad);
		AddArrowEdgePad(_padStick, InputType.PadRightStickRight, EnabledArrows.Right, "R", _fontSizePad);

		// D-pad directions get no label; the single edge arrow alone marks the direction.
		AddArrowEdgePad(_padDPad, InputType.PadDPadUp, EnabledArrows.Up);
		AddArrowEdgePad(_padDPad, InputType.PadDPadDown, EnabledArrows.Down);
		AddArrowEdgePad(_padDPad, InputType.PadDPadLeft, EnabledArrows.Left);
		AddArrowEdgePad(_padDPad, InputType.PadDPadRight, EnabledArrows.Right);

		// Back and Start share one shape and differ only in arrow direction.
		AddArrowFullPad(_padSystem, InputType.PadBack, EnabledArrows.Left);
		AddArrowFullPad(_padSystem, InputType.PadStart, EnabledArrows.Right);
	
	}

	void AddAllPadAxes()
	{
		// Each stick axis shows both arrows of its axis along with the stick label.
		AddAxisPad(_padStick, InputType.PadLeftStickX, EnabledArrows.Left | EnabledArrows.Right, "L");
		AddAxisPad(_padStick, InputType.PadLeftStickY, EnabledArrows.Up | EnabledArrows.Down, "L");
		AddAxisPad(_padStick, InputType.PadRightStickX, EnabledArrows.Left | EnabledArrows.Right, "R");
		AddAxisPad(_padStick, InputType.PadRightStickY, EnabledArrows.Up | EnabledArrows.Down, "R");
		// D-pad axes have no label, so only the paired arrows show.
		AddAxisPad(_padDPad, InputType.PadDPadX, EnabledArrows.Left | EnabledArrows.Right);
		AddAxisPad(_padDPad, InputType.PadDPadY, EnabledArrows.Up | EnabledArrows.Down);
	}
}
