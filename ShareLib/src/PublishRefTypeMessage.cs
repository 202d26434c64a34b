using Lidgren.Network;

namespace ShareLib
{
    // Message form for publishing a ref type
    public struct PublishRefTypeMessage : NetObject
    {
        public string typeAssemblyQualifiedName;
        public ShareGUID objectGUID;
        public ShareGUID[] fieldGUIDs;   // Must be ordered in the same way as the public
                                            // object field list

        public void Encode(NetBuffer msg)
        {
               msg.Write((int)ShareLibMessageType.PublishRefTypeMessage);
               msg.Write(objectGUID.data);
               msg.Write(typeAssemblyQualifiedName);

               msg.Write(fieldGUIDs.Length);
               foreach (ShareGUID sg in fieldGUIDs)
                   msg.Write(sg.data);
        }

        public void Decode(NetBuffer msg)
        {
            msg.ReadInt32(); // Strip off the message type

            this.objectGUID = new ShareGUID(msg.ReadInt64());
            this.typeAssemblyQualifiedName = msg.ReadString();

            int nFields = msg.ReadInt32();
            fieldGUIDs = new ShareGUID[nFields];
            for (int i = 0; i < nFields; i++)
                fieldGUIDs[i] = new ShareGUID(msg.ReadInt64());
        }

    }
}
