/*
 * Reads one value of a given type from a byte array with a Lidgren NetBuffer. The type tests run
 * in order: primitives, enums, vectors, angles, dates and strings are read directly; enums always
 * come as 64-bit integers converted with Enum.ToObject; arrays recurse element by element; and any
 * remaining type is read as a GUID and looked up with FindObjectData.
 */
using System;
using Lidgren.Network;
using MelsaTor;

namespace ShareLib
{
    public abstract partial class ShareViewer
    {
        // The inverse of SerializeValue. Objects are found by their GUID; one that has not
        //  arrived yet leaves the value unset and answers WaitingForObject
        public ValueUpdateStatus DeserializeValueType(Type type, byte[] data, out object value)
        {
            // Each call wraps its own buffer, so every array element is read from its own
            // length-prefixed slice.
            NetBuffer nb = new NetBuffer(data);
            value = null;

            if (type == typeof(bool))
                value = nb.ReadBoolean();
            else if (type == typeof(int))
                value = nb.ReadInt32();
            else if (type == typeof(double))
                value = nb.ReadDouble();
            else if (type == typeof(float))
                value = nb.ReadSingle();
            else if (type == typeof(long))
                value = nb.ReadInt64();
            else if (type.IsEnum)
                value = Enum.ToObject(type, nb.ReadInt64());
            else if (type == typeof(Vector2))
                value = new Vector2(nb.ReadDouble(), nb.ReadDouble());
            else if (type == typeof(Angle1))
                value = new Angle1(nb.ReadDouble());
            else if (type == typeof(DateTime))
                value = DateTime.FromBinary(nb.ReadInt64());
            else if (type == typeof(string))
                value = nb.ReadString();
            else if (type.IsArray)
            {
                // Layout: an int32 element count, then for each element an int32 byte length
                // followed by that many bytes.
                Array arr = Array.CreateInstance(type.GetElementType(), nb.ReadInt32());
                for (int i = 0; i < arr.Length; i++)
                {
                    object element;
                    ValueUpdateStatus vus = DeserializeValueType(type.GetElementType(), nb.ReadBytes(nb.ReadInt32()), out element);
                    // The first element that is not Success stops the whole array; value stays
                    // null.
                    if (vus != ValueUpdateStatus.Success)
                        return vus;
                    arr.SetValue(element, i);
                }
                value = arr;
            }
            else
            {
                ShareGUID guid = new ShareGUID(nb.ReadInt64());
                // A null GUID gives a null value with Success.
                if (guid != ShareGUID.Null)
                {
                    ObjectData od = FindObjectData(guid);
                    if (od == null)
                        return ValueUpdateStatus.WaitingForObject;
                    value = od.obj;
                }
            }

            return ValueUpdateStatus.Success;
        }
    }
}
