/*
 * Interpolates a 3D point over time by keeping one Curve1D per axis and forwarding each call's X,
 * Y or Z component to the matching curve.
 */
using Microsoft.Xna.Framework;
namespace SollaRio {

	// --------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// Curve1D for each of X, Y and Z.
	/// </summary>
	internal class Curve3D {
		private Curve1D curveX = new Curve1D();
		private Curve1D curveY = new Curve1D();
		private Curve1D curveZ = new Curve1D();

		public void SetTangents() {
			curveX.SetTangents();
			curveY.SetTangents();
			curveZ.SetTangents();
		}

		/// <summary>
		/// Each point enters all three curves with the same time, so their keys stay aligned for
		/// GetPointOnCurve.
		/// </summary>
		public void AddPoint(Vector3 value, float time) {
			curveX.AddPoint(value.X, time);
			curveY.AddPoint(value.Y, time);
			curveZ.AddPoint(value.Z, time);
		}

		public Vector3 GetPointOnCurve(float time) {
			return new Vector3(curveX.GetPointOnCurve(time), curveY.GetPointOnCurve(time), curveZ.GetPointOnCurve(time));
		}
	}
}
