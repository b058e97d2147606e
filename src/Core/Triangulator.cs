/*
 * Splits a simple polygon, given as ordered points in the XY plane, into triangles by ear clipping
 * and returns vertex indices in groups of three. Fewer than three points gives an empty array.
 */
using System.Collections.Generic;

namespace Core{
    public static class Triangulator{
        public static int[] Triangulate(System.Collections.Generic.List<UnityEngine.Vector3> points){
			var indices = new System.Collections.Generic.List<int>();
			int pointCount=points.Count;
			if (pointCount<3){
				return indices.ToArray();
			}
			int[] vertexIndices =new int[pointCount];
			// Working order is made counter-clockwise: a non-positive signed area reverses the
			// index order.
			if (Area(points) > 0f){
				for(int i=0; i<pointCount; i++){
					vertexIndices[i]=i;
				}
			}else{
				for(int i=0; i<pointCount; i++){
					vertexIndices[i]=(pointCount-1)-i;
				}
			}
 			
			int remaining=pointCount;
			// After 2 × remaining attempts without clipping an ear, the loop gives up and returns
			// the triangles found so far.
			int guard=2*remaining;
			int triangleCount = 0;
			int current = remaining - 1;

			while (remaining > 2){
				if (guard-- <= 0){
					return indices.ToArray();
				}
				
				int previous=current;
				if (remaining <= previous){
					previous=0;
				}
				current=previous+1;
				if (remaining <= current){
					current=0;
				}

				int next=current+1;
				if (remaining <= next){
					next=0;
				}

				if(Snip(points, previous, current, next, remaining, vertexIndices))
				{
					indices.Add(vertexIndices[previous]);
					indices.Add(vertexIndices[current]);
					indices.Add(vertexIndices[next]);
					triangleCount++;
					// Removing the ear tip shifts later indices left by one, so the polygon stays
					// contiguous in the first remaining slots.
					int target =current;

					for (int j=current+1; j<remaining; j++){	
						vertexIndices[target] =	vertexIndices[j];
							target++; 
					}		
					remaining--;
					guard=2*remaining;
				}
			}
			// Reversing the list flips each triangle's vertex order as well. For a
			// counter-clockwise unit square the result is [3,0,1,1,2,3], which becomes
			// [3,2,1,1,0,3].
			indices.Reverse();
			return indices.ToArray();
        }
        
        /// <summary>
        /// Shoelace formula on x and y only; positive for counter-clockwise points.
        /// </summary>
        static float Area(System.Collections.Generic.List<UnityEngine.Vector3> points){
			int count=points.Count;
			float area=0f;
			int previous=count-1;

			for (int i=0; i<count; previous=i++){
				UnityEngine.Vector3 previousPoint=points[previous];
				UnityEngine.Vector3 currentPoint=points[i];
				area +=previousPoint.x*currentPoint.y-currentPoint.x*previousPoint.y;				
			}
			return area*0.5f;
        }
        
		private static bool Snip(List<UnityEngine.Vector3> points, int previous, int current, int next, int count, int[] vertexIndices){

			int index;
			UnityEngine.Vector3 pointA = points[vertexIndices[previous]];
			UnityEngine.Vector3 pointB = points[vertexIndices[current]];
			UnityEngine.Vector3 pointC = points[vertexIndices[next]];

			// The corner must turn left by at least float.Epsilon, so reflex and collinear corners
			// are rejected.
			if ((float.Epsilon) >((pointB.x - pointA.x) * (pointC.y - pointA.y)) - ((pointB.y - pointA.y) * (pointC.x - pointA.x))){ 
				return false;
			}

			for (index = 0; index< count; index++){
				if ((index==previous) ||(index==current) || (index==next)){
					continue;
				}
				UnityEngine.Vector3 point=points[vertexIndices[index]];

				if (InsideTriangle(pointA, pointB, pointC, point)){
					return false;
				}
			}

			return (true);
		}
		
        /// <summary>
        /// The Vector3 arguments convert to Vector2, dropping z. Every edge cross product is
        /// non-negative, so points on an edge count as inside.
        /// </summary>
        static bool InsideTriangle(UnityEngine.Vector2 pointA, UnityEngine.Vector2 pointB, UnityEngine.Vector2 pointC, UnityEngine.Vector2 point){
			float ax = pointC.x - pointB.x;
			float ay = pointC.y - pointB.y;
			float bx = pointA.x - pointC.x;
			float by = pointA.y - pointC.y;
			float cx = pointB.x - pointA.x;
			float cy = pointB.y - pointA.y;

			float apx = point.x - pointA.x;
			float apy = point.y - pointA.y;

			float bpx = point.x - pointB.x;
			float bpy = point.y - pointB.y;
			float cpx = point.x - pointC.x;
			float cpy = point.y - pointC.y;

			float aCrossBp = ax * bpy - ay * bpx;
			float cCrossAp = cx * apy - cy * apx;
			float bCrossCp = bx * cpy - by * cpx;

			return
				(aCrossBp >= 0f) &&
				(bCrossCp >= 0f) &&
				(cCrossAp >= 0f); 
			}
    }    
}
