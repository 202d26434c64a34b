/*
 * Lets shared lists of any element type expose items as object arrays.
 */
namespace ShareLib
{
    public abstract class BaseShareList : SharedObject
    {
        public abstract object[] GetObjects();
        public abstract void SetObjects(object[] objects);
    }
}
