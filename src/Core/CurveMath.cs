/*
 * Quadratic Bézier interpolation for floats and vectors, plus reflection of a point across a line
 * through two points.
 */
namespace Core{
	public static class CurveMath{
		public static float QuadraticBezier(float start, float control, float end, float t){
				// Weights (1-t)², 2(1-t)t and t²; start 0, control 2, end 0 at t = 0.5 gives 1.
				return start*(1-t)*(1-t)+control*2*(1-t)*t+end*t*t;
		}

		public static UnityEngine.Vector3 QuadraticBezier(UnityEngine.Vector3 start, UnityEngine.Vector3 control, UnityEngine.Vector3 end, float t){
			start.x=QuadraticBezier(start.x, control.x, end.x, t);
			start.y=QuadraticBezier(start.y, control.y, end.y, t);
			start.z=QuadraticBezier(start.z, control.z, end.z, t);
			return start;	
		}

		public static UnityEngine.Vector3 Mirror(UnityEngine.Vector3 lineStart, UnityEngine.Vector3 lineEnd, UnityEngine.Vector3 point){
			var direction=UnityEngine.Vector3.Normalize(lineEnd-lineStart);
			var projection=UnityEngine.Vector3.Dot(direction, point-lineStart);
			// Foot of the perpendicular; line (0,0,0)-(1,0,0) and point (2,3,0) give foot (2,0,0)
			// and result (2,-3,0).
			var foot=lineStart+direction*projection;
	 		return foot+(foot-point);
		}
	}
}
