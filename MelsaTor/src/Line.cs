/*
 * Describes a line by a start point and a normalized direction, with tolerance-based tests for
 * whether it holds a point or is collinear with another line.
 */
using System;
using System.Net.Mime;

namespace MelsaTor
{
	public class Line
	{
		public Vector3 start;
		public Vector3 n; //normalized direction
		
		public Line()
		{
			
		}
		
		public Line(Vector3 start, Vector3 n)
		{
			this.start = start;
			this.n = n.NormalizedCopy();
		}
		
		public bool ContainsPoint(Vector3 pos)
		{
			return GeometryFuncs.LinePointDistance(start, start+n, pos) < 1e-6;
		}
		
		public bool Collinear(Line r)
		{
			// The absolute dot product also accepts lines that point in opposite directions.
			return Math.Abs(n.Dot(r.n)) > 0.99999 && ContainsPoint(r.start);
		}
	}
}
