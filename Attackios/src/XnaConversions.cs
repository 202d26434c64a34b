/*
 * Extension methods that turn MelsaTor's double vectors into XNA's float vectors, narrowing every
 * component to float.
 */
namespace Attackios
{
    public static class XnaConversions
    {
        public static Microsoft.Xna.Framework.Vector2 ToXnaVector(this MelsaTor.Vector2 v)
        {
            return new Microsoft.Xna.Framework.Vector2((float)v.X, (float)v.Y);
        }

        public static Microsoft.Xna.Framework.Vector3 ToXnaVector(this MelsaTor.Vector3 v)
        {
            return new Microsoft.Xna.Framework.Vector3((float)v.X, (float)v.Y, (float)v.Z);
        }
    }
}
