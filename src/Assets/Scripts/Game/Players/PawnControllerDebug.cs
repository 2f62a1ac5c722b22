/*
 * Collects named float readings and draws them with Unity's immediate-mode GUI, so Draw belongs
 * inside an OnGUI call. Each name keeps its current value with a running min and max, plus an
 * optional raw value tracked the same way once one is passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PawnControllerDebug
{
	private class StateValue
	{
		public float Current;

		/// <summary>
		/// The extremes start inverted, so the first Set makes both equal to that value.
		/// </summary>
		public float Min = float.MaxValue;

		public float Max = float.MinValue;

		public void Set(float value)
		{
			this.Current = value;
			this.Min = Mathf.Min(this.Min, value);
			this.Max = Mathf.Max(this.Max, value);
		}
	}

	private class State
	{
		public StateValue Value;

		public StateValue RawValue;

		public State()
		{
			this.Value = new StateValue();
		}
	}

	private Dictionary<string, State> _state;

	public PawnControllerDebug()
	{
		this._state = new Dictionary<string, State>();
	}

	public void Add(string name, float value, float? rawValue = null)
	{
		State state;
		if (!this._state.TryGetValue(name, out state))
		{
			state = new State();
			this._state[name] = state;
		}
		if (rawValue.HasValue)
		{
			// Raw tracking is created on first use, so Draw shows it only for names that were ever
			// given a raw value.
			if (state.RawValue == null)
			{
				state.RawValue = new StateValue();
			}
			state.RawValue.Set(rawValue.Value);
		}
		state.Value.Set(value);
	}

	public void Draw(float x, float y, float width, float height, float lineHeight = 20f)
	{
		Rect position = new Rect(x, y, width, height);
		Rect rect = new Rect(x + 5f, y + 5f, width, lineHeight);
		GUI.Box(position, string.Empty);
		// With the default lineHeight of 20 each row steps down 25 px, so an entry takes 5 rows
		// (125 px), or 9 rows with a raw value; the box height is up to the caller.
		foreach (KeyValuePair<string, State> pair in this._state)
		{
			State value = pair.Value;
			rect.x = x + 5f;
			GUI.Label(rect, string.Format("{0}:", pair.Key));
			rect.x += 15f;
			rect.y += rect.height + 5f;
			this.DrawState(ref rect, "Value", value.Value);
			if (value.RawValue != null)
			{
				this.DrawState(ref rect, "Raw value", value.RawValue);
			}
		}
	}

	private void DrawState(ref Rect rect, string name, StateValue value)
	{
		float x = rect.x;
		GUI.Label(rect, string.Format("{0}:", name));
		rect.x += 15f;
		rect.y += rect.height + 5f;
		GUI.Label(rect, string.Format("Cur: {0}", value.Current));
		rect.y += rect.height + 5f;
		GUI.Label(rect, string.Format("Min: {0}", value.Min));
		rect.y += rect.height + 5f;
		GUI.Label(rect, string.Format("Max: {0}", value.Max));
		rect.y += rect.height + 5f;
		// x is restored so the next block starts at the same indent.
		rect.x = x;
	}
}
