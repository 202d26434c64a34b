/*
 * Holds plain records for intersection bookkeeping: parameter values t, positions, start flags and
 * counts of starts and ends.
 */
using System.Windows.Forms;
using Tao.DevIl;
using Tao.OpenGl;

namespace MelsaTor
{
    public class IntersectionGroup
    {
        public int numStarts;
        public int numEnds;
        public double t;
        public bool old;

        /// <summary>
        /// A group counts as an end only when ends outnumber starts. A tie counts as a start.
        /// </summary>
        public bool IsEnd
        {
            get
            {
                return numEnds > numStarts;
            }
        }

        public bool IsStart
        {
            get
            {
                return !IsEnd;
            }
        }
    }

    public class Intersection
    {
        public double t;
        public Vector2 pos;
        public bool start;
        public bool old;
    }

    public class IntersectingSegment
    {
        public IntersectionGroup a;
        public IntersectionGroup b;
    }
}
