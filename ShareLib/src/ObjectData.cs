/*
 * Links a shared object to its GUID and synced member records.
 */
using System.Collections.Generic;

namespace ShareLib
{
    // Helper class
    public class ObjectData
    {
        public object obj;
        public ShareGUID GUID;
        public List<ValueTypeData> fields = new List<ValueTypeData>();
    }
}
