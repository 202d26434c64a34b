using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MelsaTor
{
    public delegate void MessageAddedDelegate(Color color, string text);

    public static class Tools
    {
        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }

        public static bool SameBytes(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// The item with the smallest value, or the default of T when there are none.
        /// </summary>
        public static T ArgMin<T>(this IEnumerable<T> items, Func<T, double> value)
        {
            T result = default(T);
            double best = double.MaxValue;
            foreach (var item in items)
            {
                var v = value(item);
                if (v < best)
                {
                    best = v;
                    result = item;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// A list that can be changed while a foreach walks it: the walk goes over a copy.
    /// </summary>
    public class ManagedList<T> : List<T>
    {
        public new List<T>.Enumerator GetEnumerator()
        {
            return new List<T>(this).GetEnumerator();
        }
    }
}
