/*
 * Describes one synced member of a shared object: its GUID, owner record, channel, and last sent
 * and received state. Subclasses read and write the member on parent.obj by reflection, as a field
 * or a non-indexed property.
 */
using System;
using Lidgren.Network;
using MelsaTor;
using System.Reflection;

namespace ShareLib
{
    public abstract class ValueTypeData
    {
        public ShareGUID GUID;
        public ObjectData parent;
        public ShareType shareType = ShareType.Reliable;

        public abstract object Value { get; set; }
        public abstract Type Type { get; }
        public abstract string Name { get; }

        /// <summary>
        /// MinValue means the first incoming update always passes the age check.
        /// </summary>
        public DateTime lastUpdated = DateTime.MinValue;

        /// <summary>
        /// Starting empty means the first Flush sends any member whose serialized bytes are
        /// non-empty.
        /// </summary>
        public byte[] lastSentValue = new byte[0];
    }

    public class FieldData : ValueTypeData
    {
        public FieldInfo field;

        public override object Value
        {
            get { return field.GetValue(parent.obj); }
            set { field.SetValue(parent.obj, value); }
        }

        public override Type Type
        {
            get { return field.FieldType; }
        }

        public override string Name
        {
            get { return field.Name; }
        }
    }

    public class PropertyData : ValueTypeData
    {
        public PropertyInfo property;

        public override object Value
        {
            get { return property.GetValue(parent.obj, null); }
            set { property.SetValue(parent.obj, value, null); }
        }

        public override Type Type
        {
            get { return property.PropertyType; }
        }

        public override string Name
        {
            get { return property.Name; }
        }
    }
}
