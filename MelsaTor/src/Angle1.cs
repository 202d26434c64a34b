using System;

namespace MelsaTor
{
    /// <summary>
    /// An angle in radians, measured from +X towards +Y.
    /// </summary>
    public struct Angle1
    {
        public double data;

        public Angle1(double radians)
        {
            data = radians;
        }

        public Angle1(Vector2 direction)
        {
            data = Math.Atan2(direction.Y, direction.X);
        }

        public Vector2 ToVector()
        {
            return new Vector2(Math.Cos(data), Math.Sin(data));
        }
    }
}
