/*
 * Pairs a value of type T with an Orientation as one sample point.
 */
namespace MelsaTor
{
    public class InterpolationPoint<T>
    {
        public T data;
        public Orientation orientation;
    }
}
