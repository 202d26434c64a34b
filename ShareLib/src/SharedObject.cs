/*
 * Gives shared objects a link to their viewer and a GUID taken from its registry, falling back to
 * the shared member currently holding this object.
 */
using System.Linq;

namespace ShareLib
{
    public class SharedObject
    {
        [ShareIgnore]
        public ShareGUID myGUID
        {
            get
            {
                ObjectData od = shareViewer.FindObjectData(this);
                if (od != null)
                    return od.GUID;
                else
                {
                    ValueTypeData fd =   shareViewer.sharedFields.FirstOrDefault(f => f.Value == this);
                    
                   
                    return fd.GUID;
                }
            }
        }

        [ShareIgnore]
        public ShareViewer shareViewer = null;
    }
}
