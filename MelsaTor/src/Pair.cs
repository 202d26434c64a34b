/*
 * Two-field holders for values of one shared type or two types.
 */
namespace MelsaTor
{
    public class Pair<T>
    {
        public T a, b;
    }

    public class Pair<T, U>
    {
        public T a;
        public U b;

        public Pair() { }
        public Pair(T a, U b) { this.a = a; this.b = b; }

    }
}
