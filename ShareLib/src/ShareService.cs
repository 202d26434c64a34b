using System;

namespace ShareLib
{
    public class ShareIgnore : Attribute
    {
   
    }

    public class ShareInclude : Attribute
    {
 
    }

    // Marks a method that other peers may call by RPC
    public class ShareRPC : Attribute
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
