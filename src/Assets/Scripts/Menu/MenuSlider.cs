/*
 * Turns Unity's Slider into a carousel-style menu control. A move along the slider's axis steps
 * the value by StepSize when no selectable neighbour lies that way. Any other move goes to normal
 * navigation. Start and OnEnable hook the label to value changes and refresh it. Setting
 * interactable or direction through this class shows or hides the arrows and rotates them to match
 * the axis.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Guarantees the settings component that Awake fetches, since every update method dereferences
/// _settings.
/// </summary>
[RequireComponent(typeof(MenuSliderSettings))]
public class MenuSlider : Slider
{
	private readonly Dictionary<MoveDirection, Func<bool>> _moveHandlers;
	private MenuSliderSettings _settings;

	public MenuSlider()
	{
		// Each handler returns true when it used the move to step the value. decreaseDirection is
		// the slider direction in which that key lowers the value. For example, Left decreases a
		// LeftToRight slider but increases a RightToLeft one.
		_moveHandlers = new Dictionary<MoveDirection, Func<bool>>
		{
			{
				MoveDirection.Left, () => MoveIf(true, () => FindSelectableOnLeft(), Direction.LeftToRight)
			},
			{
				MoveDirection.Up, () => MoveIf(false, () => FindSelectableOnUp(), Direction.TopToBottom)
			},
			{
				MoveDirection.Down, () => MoveIf(false, () => FindSelectableOnDown(), Direction.BottomToTop)
			},
			{
				MoveDirection.Right, () => MoveIf(true, () => FindSelectableOnRight(), Direction.RightToLeft)
			},
		};
	}

	/// <summary>
	/// This property and direction are hidden with new, so only sets made through a
	/// MenuSlider-typed reference refresh the arrows.
	/// </summary>
	public new bool interactable
	{
		get { return base.interactable; }
		set
		{
			base.interactable = value;
			UpdateArrows();
		}
	}

	public new Direction direction
	{
		get { return base.direction; }
		set
		{
			base.direction = value;
			UpdateArrows();
		}
	}

	protected override void Awake()
	{
		base.Awake();

		_settings = GetComponent<MenuSliderSettings>();
	}

	protected override void Start()
	{
		base.Start();

		UpdateChildren();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		UpdateChildren();
	}

	private void UpdateChildren()
	{
		if (_settings.Label != null)
		{
			// Removing before adding keeps UpdateLabel registered once, because OnEnable can run
			// many times.
			onValueChanged.RemoveListener(UpdateLabel);
			onValueChanged.AddListener(UpdateLabel);
			UpdateLabel(value);
		}

		UpdateArrows();
	}

	private bool MoveIf(bool horizontal, Func<Selectable> findNeighbor, Direction decreaseDirection)
	{
		var carouselDirection = direction == Direction.LeftToRight ||
		                        direction == Direction.RightToLeft;

		// Cancel if directions differ.
		var moving = horizontal && carouselDirection ||
		             !horizontal && !carouselDirection;

		// Perpendicular moves, and moves toward an existing neighbour, return false so OnMove
		// hands them to base navigation.
		if (!moving || findNeighbor() != null)
			return false;

		if (direction == decreaseDirection)
			Decrease();
		else
			Increase();

		// Every step plays the Next sound, whichever way it goes.
		Singleton<MainCanvas>.Find().PlaySound(MenuContextAction.Next);
		return true;
	}

	public override void OnMove(AxisEventData eventData)
	{
		if (!IsActive() || !IsInteractable() || eventData == null || !_moveHandlers.ContainsKey(eventData.moveDir))
		{
			base.OnMove(eventData);
			return;
		}

		var movingOrNeighboring = _moveHandlers[eventData.moveDir];
		if (!movingOrNeighboring())
			base.OnMove(eventData);
	}

	public void Decrease()
	{
		// Slider's value setter clamps to minValue and maxValue, so stepping past an end leaves
		// the value at the limit.
		value -= _settings.StepSize;
	}

	public void Increase()
	{
		value += _settings.StepSize;
	}

	private void UpdateLabel(float newValue)
	{
		string formattedValue;
		switch (_settings.LabelType)
		{
			case MenuSliderSettings.ValueType.Multiplier:
				formattedValue = $"{newValue:F1}x";
				break;
			case MenuSliderSettings.ValueType.Percent:
				// Percent treats the value as a fraction, so 0.25 shows as 25%.
				formattedValue = $"{newValue * 100:F0}%";
				break;
			case MenuSliderSettings.ValueType.RatePerSecond:
				formattedValue = $"{newValue:F0}/s";
				break;
			case MenuSliderSettings.ValueType.Integer:
				formattedValue = $"{newValue:F0}";
				break;
			// At the slider's minimum, Limit and TimeLimit show "none" instead of a number. With a
			// minimum of 0, the value 0 shows "none" and 5 shows "5 min.".
			case MenuSliderSettings.ValueType.Limit:
				formattedValue = Mathf.Approximately(newValue, minValue) ? "none" : $"{newValue:F0}";
				break;
			case MenuSliderSettings.ValueType.TimeLimit:
				formattedValue = Mathf.Approximately(newValue, minValue) ? "none" : $"{newValue:F0} min.";
				break;
			case MenuSliderSettings.ValueType.RespawnTime:
				formattedValue = $"{newValue:F1}s";
				break;
			default:
				formattedValue = newValue.ToString(CultureInfo.CurrentCulture);
				break;
		}

		_settings.Label.GetComponent<Text>().text = formattedValue;
		// When ShowLabel is false the label is hidden, but its text is still kept current.
		_settings.Label.SetActive(_settings.ShowLabel);

		UpdateRotation();
	}

	private void UpdateArrows()
	{
		_settings.LeftArrow.SetActive(IsInteractable());
		_settings.RightArrow.SetActive(IsInteractable());

		UpdateRotation();
	}

	private void UpdateRotation()
	{
		switch (direction)
		{
			case Direction.LeftToRight:
				RotateChildren(0f);
				break;
			case Direction.RightToLeft:
				RotateChildren(180f);
				break;
			case Direction.BottomToTop:
				RotateChildren(90f);
				break;
			case Direction.TopToBottom:
				RotateChildren(-90f);
				break;
		}
	}

	private void RotateChildren(float z)
	{
		RotateChild(_settings.LeftArrow, z);
		RotateChild(_settings.RightArrow, z);
	}

	private void RotateChild(GameObject child, float z)
	{
		child.GetComponent<RectTransform>().rotation = Quaternion.Euler(0f, 0f, z);
	}

	public void OnHover()
	{
		Singleton<MainCanvas>.Find().PlayHoverSound();
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		OnHover();
	}
}
