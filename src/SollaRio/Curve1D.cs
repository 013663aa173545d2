/*
 * Wraps an XNA Curve that repeats itself before and after its keys. Points are added by value and
 * time, SetTangents derives each key's tangents from its neighbours, and GetPointOnCurve evaluates
 * the curve. Tangents change only when SetTangents runs, so call it after the last AddPoint.
 */
using System;
using Microsoft.Xna.Framework;
namespace SollaRio {
	
	// --------------------------------------------------------------------------------------------------------------
	internal class Curve1D {
		public Curve curve = new Curve();
		
		public Curve1D() {
			curve.PostLoop = CurveLoopType.Cycle;
			curve.PreLoop = CurveLoopType.Cycle;
		}
		
		public void SetTangents() {
			CurveKey previous, next, current;
			int prevId, nextId;
			for (int i=0; i<curve.Keys.Count; i++) {
				prevId = i-1;
				// At either end the key is used as its own missing neighbour.
				if (prevId<0)
					prevId = i;
				
				nextId= i+1;
				if (nextId==curve.Keys.Count)
					nextId = i;
				
				previous = curve.Keys[prevId];
				next = curve.Keys[nextId];
				current = curve.Keys[i];
				SetCurveKeyTangent(ref previous, ref current, ref next);
				curve.Keys[i] = current;
			}
		}
		
		
		// --------------------------------------------------------------------------------------------------------------
		private static void SetCurveKeyTangent(ref CurveKey prev, ref CurveKey cur, ref CurveKey next) {
			float dt = next.Position - prev.Position;
			float dv = next.Value - prev.Value;
			
			// This also covers a single key, where prev and next coincide and dt is zero, so no
			// division happens.
			if (Math.Abs(dv) < float.Epsilon) {
                cur.TangentIn = 0f;
                cur.TangentOut = 0f;
                return;
            }

			// The change across both neighbours is split by each segment's width: prev at 0 with
			// value 0, cur at 1, next at 4 with value 8 give TangentIn 2 and TangentOut 6.
			cur.TangentIn = dv * (cur.Position - prev.Position) / dt;
			cur.TangentOut = dv * (next.Position - cur.Position) / dt;
		}

		
		
		// --------------------------------------------------------------------------------------------------------------
		public void AddPoint(float value, float time) {
			// CurveKey takes position first, so the arguments are swapped here.
			curve.Keys.Add(new CurveKey(time,value));
		}
		
		public float GetPointOnCurve(float time) {
			float v = curve.Evaluate(time);
			return v;
		}
		
	}
}
