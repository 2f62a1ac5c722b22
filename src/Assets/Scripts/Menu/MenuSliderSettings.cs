/*
 * Holds the inspector data MenuSlider reads: label object and format, arrow objects, label
 * visibility and step size.
 */
using UnityEngine;

public class MenuSliderSettings : MonoBehaviour
{
	public GameObject Label;

	public ValueType LabelType;
	public GameObject LeftArrow;
	public GameObject RightArrow;

	public bool ShowLabel = true;
	public float StepSize = 0.05f;

	public enum ValueType
	{
		Percent,
		Multiplier,
		RatePerSecond,
		Integer,
		TimeLimit,
		Limit,
		RespawnTime,
	}
}
