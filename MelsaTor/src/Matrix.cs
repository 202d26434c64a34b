/*
 * Small matrix types. Matrix2x2 multiplies a Vector2 as a column vector, Matrix4x4 stores a
 * row-major array filled from column-major input, and Orientation writes a rotation into the
 * upper-left 3×3 of an identity Matrix4x4, using Rodrigues' formula to turn +Y onto a given
 * direction.
 */
using System;

namespace MelsaTor
{
    public struct Matrix2x2
    {
        public double m00, m01, m10, m11;

        public Matrix2x2(double m00, double m01, double m10, double m11)
        {
            this.m00 = m00; this.m01 = m01; this.m10 = m10; this.m11 = m11;
        }

        public static Vector2 operator *(Matrix2x2 m, Vector2 v)
        {
            // Row times column: m00=0, m01=-1, m10=1, m11=0 takes (1,0) to (0,1), a quarter turn
            // counter-clockwise.
            return new Vector2(m.m00 * v.X + m.m01 * v.Y, m.m10 * v.X + m.m11 * v.Y);
        }
    }

    public class Matrix4x4
    {
        double[,] m = new double[4, 4];

        /// <summary>
        /// Takes 16 values in OpenGL's column-major order, as glGetDoublev fills them.
        /// </summary>
        public Matrix4x4(double[] values)
        {
            // Example: values[4] (column 1, row 0) lands in m[0,1], and values[12], values[13] and
            // values[14] fill column 3.
            for (int col = 0; col < 4; col++)
                for (int row = 0; row < 4; row++)
                    m[row, col] = values[col * 4 + row];
        }

        public double this[int row, int col]
        {
            get { return m[row, col]; }
            set { m[row, col] = value; }
        }

        public Matrix4x4 Transpose
        {
            get
            {
                // Starts from all zeros, and every entry is then overwritten.
                var result = new Matrix4x4(new double[16]);
                for (int row = 0; row < 4; row++)
                    for (int col = 0; col < 4; col++)
                        result[col, row] = m[row, col];
                return result;
            }
        }
    }

    public class Orientation
    {
        /// <summary>
        /// The rotation that takes local +Y to the orientation's direction.
        /// </summary>
        public Matrix4x4 MatrixForm = new Matrix4x4(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Orientation FromLine(Vector3 dir)
        {
            var result = new Orientation();
            var d = dir.NormalizedCopy();
            var y = new Vector3(0, 1, 0);
            var axis = y.CrossProduct(d);
            var s = axis.Length();
            // Since both vectors have unit length, s is the sine and c the cosine of the angle
            // from +Y to d.
            var c = y.Dot(d);
            // Rodrigues' formula. Along +Y or against it the axis vanishes; X serves then, since
            // the turn is either none or half a turn.
            if (s < 1e-12)
            {
                axis = new Vector3(1, 0, 0);
                // With s = 0 the sine terms drop out: c = 1 leaves the identity, and c = -1 gives
                // diag(1,-1,-1), a half turn about X.
                s = 0;
            }
            else
                axis = axis / s;
            var t = 1 - c;
            double x = axis.X, yy = axis.Y, z = axis.Z;
            // Matrix4x4 is a class, so r is result.MatrixForm itself and these writes change it;
            // the fourth row and column stay identity.
            var r = result.MatrixForm;
            r[0, 0] = t * x * x + c; r[0, 1] = t * x * yy - s * z; r[0, 2] = t * x * z + s * yy;
            r[1, 0] = t * x * yy + s * z; r[1, 1] = t * yy * yy + c; r[1, 2] = t * yy * z - s * x;
            r[2, 0] = t * x * z - s * yy; r[2, 1] = t * yy * z + s * x; r[2, 2] = t * z * z + c;
            return result;
        }
    }
}
