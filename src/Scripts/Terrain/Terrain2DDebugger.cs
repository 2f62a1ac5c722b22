/*
 * Scene component that records the input polygons, intermediate points and result of a clipping
 * run, and draws them as gizmos once a failure is flagged. SetArguments clears every earlier
 * record, and SetEnterExit, AddMirror, SetLoopFailure and SetResult fill it. The static
 * FailureDetected reaches the instance through Find, and setting it to true logs the loop and
 * result details.
 */
using System.Collections.Generic;
using UnityEngine;
using WeilerAtherton;

/// <summary>
/// Debug object for artifacts
/// </summary>
public class Terrain2DDebugger : DebugTool, IDebugger
{
	public bool DrawSubject = true;
	public bool DrawClip = true;
	public bool DrawResult = true;
	public bool DrawMirrors = true;
	public bool DrawEntering = true;
	public bool DrawExiting = true;
	public int DrawResultId = -1;

	private bool _failureDetected;
	private Polygon _subject;
	private Polygon _clip;
	private List<Vector2> _entering;
	private List<Vector2> _exiting;
	private List<Vector2> _mirrors;
	private int _loopFailure;
	private List<Vector2> _polygonState;
	private List<Polygon> _result;
	private bool _hadIntersections;

	/// <summary>
	/// Searches the scene on every call and returns null when no instance exists; FailureDetected
	/// then reads false and ignores writes.
	/// </summary>
	public static Terrain2DDebugger Find()
	{
		return FindObjectOfType<Terrain2DDebugger>();
	}

	public static bool FailureDetected
	{
		get
		{
			var instance = Find();
			return instance && instance._failureDetected;
		}
		set
		{
			var instance = Find();
			if (!instance)
				return;

			instance._failureDetected = value;

			if (instance._failureDetected)
				instance.OnFailure();
		}
	}

	/// <summary>
	/// Sets algorithm arguments
	/// </summary>
	/// <param name="subject"></param>
	/// <param name="clip"></param>
	public void SetArguments(Polygon subject, Polygon clip)
	{
		_subject = subject;
		_clip = clip;

		_entering = null;
		_exiting = null;

		_mirrors = null;

		// -1 means no loop failure; OnFailure logs loop details only at 0 or above.
		_loopFailure = -1;
		_polygonState = null;

		_result = null;
		_hadIntersections = false;
	}

	public void SetEnterExit(List<Vector2> entering, List<Vector2> exiting)
	{
		_entering = entering;
		_exiting = exiting;
	}

	public void AddMirror(Vector2 v)
	{
		if (_mirrors == null)
			_mirrors = new List<Vector2>();

		_mirrors.Add(v);
	}

	public void SetLoopFailure(int loopId, List<Vector2> polygonState)
	{
		// Sets the instance flag directly, which starts gizmo drawing but, unlike the static
		// setter, does not call OnFailure.
		_failureDetected = true;

		_loopFailure = loopId;
		_polygonState = polygonState;
	}

	public void SetResult(List<Polygon> result, bool hadIntersections)
	{
		_result = result;
		_hadIntersections = hadIntersections;
	}

	private void OnFailure()
	{
		if (_loopFailure >= 0)
			Debug.Log("Loop failure - id: " + _loopFailure + ", polygon state: " + _polygonState.Count);

		if (_result != null)
			Debug.Log("Result info - count: " + _result.Count + ", had inters.: " + _hadIntersections);
	}

	private void OnDrawGizmos()
	{
		if (!_failureDetected)
			return;

		if ((_result != null) && DrawResult)
		{
			GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = Color.green;
			// A DrawResultId inside the result's range draws that piece alone; -1 or any
			// out-of-range value draws every piece.
			if (DrawResultId >= 0 && DrawResultId < _result.Count)
				GizmosExt.DrawPolygon(_result[DrawResultId]);
			else foreach (var polygon in _result)
					GizmosExt.DrawPolygon(polygon);
		}

		if (DrawSubject)
		{
			GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = Color.yellow;
			GizmosExt.DrawPolygon(_subject);
		}

		if (DrawClip)
		{
			GizmosExt.PrimaryColor = GizmosExt.SecondaryColor = Color.magenta;
			GizmosExt.DrawPolygon(_clip);
		}

		// One counter runs through the mirror, entering and exiting points, so each point drawn is
		// turned 7 degrees further than the one before.
		var id = 0;

		if (DrawMirrors && _mirrors != null)
		{
			Gizmos.color = Color.gray;
			DrawPoints(_mirrors, ref id);
		}

		if (DrawEntering && _entering != null)
		{
			Gizmos.color = Color.white;
			DrawPoints(_entering, ref id);
		}

		if (DrawExiting && _exiting != null)
		{
			Gizmos.color = Color.black;
			DrawPoints(_exiting, ref id);
		}
	}

	private void DrawPoints(List<Vector2> points, ref int id)
	{
		const float degRot = 7f;

		foreach (var point in points)
		{
			var from = point;
			var to = point;

			var x = 0f;
			var y = 0f;
			var z = id++ * degRot;

			// Draws a line of length 1 from the point, rotated id times 7 degrees about the z
			// axis: id 0 points right, and id 2 points at 14 degrees.
			Gizmos.DrawLine(from, to + (Vector2)(Quaternion.Euler(x, y, z) * Vector3.right * .5f) * 2f);
		}
	}
}
