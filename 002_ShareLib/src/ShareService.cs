using System;

namespace ShareLib
{
    public class ShareIgnore : Attribute
    {
   
    }

    public class ShareInclude : Attribute
    {
 
    }

    public class ShareContract : Attribute
    {
        public ShareType ShareType;

        public ShareContract(ShareType ShareType)
        {
            this.ShareType = ShareType;
        }
    }

}
