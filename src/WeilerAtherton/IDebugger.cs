using System.Collections.Generic;
using UnityEngine;

namespace WeilerAtherton
{
	/// <summary>
	/// Receives the steps of a Polygon.Clipping call, to show them when it fails
	/// </summary>
	public interface IDebugger
	{
		/// <summary>Starts a call: its two operands</summary>
		void SetArguments(Polygon subject, Polygon clip);

		/// <summary>Points where the subject's border enters and exits the clip's region</summary>
		void SetEnterExit(List<Vector2> entering, List<Vector2> exiting);

		/// <summary>A point of a clockwise (hole) loop of the result</summary>
		void AddMirror(Vector2 point);

		/// <summary>A loop that could not be closed, with the vertices traced so far</summary>
		void SetLoopFailure(int loopId, List<Vector2> polygonState);

		/// <summary>Ends a call: its result, and whether the borders touched or crossed</summary>
		void SetResult(List<Polygon> result, bool hadIntersections);
	}
}
