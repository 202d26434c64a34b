/*
 * Tracks objects shared between peers and moves their state over the network. Publishing an object
 * gives it, and each of its eligible public fields and read-write properties, a GUID built from
 * myClientId and nextObjectId. It then broadcasts a PublishRefTypeMessage, and Flush sends
 * UpdateValueTypeMessages for members whose serialized bytes changed since they were last sent. A
 * receiving peer rebuilds the object in HandleNewRefType, walking its members in the same order to
 * pair them with the sent GUIDs. It applies updates through ProcessValueUpdate and parks any it
 * cannot place yet in waitingUpdates. RPC arguments are serialized like values and run only on
 * methods marked ShareRPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using System.Reflection;
using MelsaTor;

namespace ShareLib
{
    public abstract partial class ShareViewer
    {

        /// <summary>
        /// These transport hooks are supplied by subclasses; ShareClient sends both over its server
        /// connection.
        /// </summary>
        public abstract void BroadcastObject(NetObject obj, NetChannel channel);
        public abstract void SendObject(NetObject obj, int targetClientId, NetChannel channel);

        public delegate void GeneralMethodVoid<T>(T a);
        public delegate void GeneralMethodVoid<T, U>(T a, U b);
        public delegate void GeneralMethodVoid<T, U, V>(T a, U b, V c);

        public delegate object GeneralMethod<T>(T a);
        public delegate object GeneralMethod<T, U>(T a, U b);
        public delegate object GeneralMethod<T, U, V>(T a, U b, V c);

        public MelsaTor.Log log = new MelsaTor.Log();

        /// <summary>
        /// Registry of every object known here, whether published locally or received; lookups scan
        /// it by reference or by GUID.
        /// </summary>
        public List<ObjectData> sharedObjects = new List<ObjectData>();
        /// <summary>
        /// Holds every member record of every registered object, searched by GUID when an update
        /// arrives.
        /// </summary>
        public List<ValueTypeData> sharedFields = new List<ValueTypeData>();

        /// <summary>
        /// Stays -1 until the server assigns an id; PublishRefType refuses to run while it is
        /// negative, since every GUID minted here embeds it.
        /// </summary>
        public int myClientId = -1;
        /// <summary>
        /// One counter numbers objects and members alike, so each gets its own number within this
        /// client.
        /// </summary>
        public uint nextObjectId = 1;

        // Cache of types in sharednetobjects
        public List<System.Type> cachedTypes = new List<System.Type>();

        /// <summary>
        /// Holds updates that could not be applied yet; they are retried each time a new object
        /// arrives.
        /// </summary>
        public ManagedList<UpdateValueTypeMessage> waitingUpdates = new ManagedList<UpdateValueTypeMessage>();

        // Serialize.  There is a separate value for publishing ref types
        public byte[] SerializeValue(object obj)
        {
            // Without sharing, a reference to an object that is not yet registered makes the whole
            // result null instead of publishing it.
            return SerializeValue(obj, false);
        }

        // Shares refs if shareObjects is true (called by Flushes)
        public byte[] SerializeValue(object obj, bool shareObjects)
        {
            NetBuffer nb = new NetBuffer();

            // Value types are matched in order and enums are widened to long. A struct not listed
            // here writes nothing, and null falls through to the reference branch.
            if (obj != null && obj.GetType().IsValueType)
            {
                // Handles actual value types
                if (obj is bool)
                    nb.Write((bool)obj);
                else if (obj is int)
                    nb.Write((int)obj);
                else if (obj is double)
                    nb.Write((double)obj);
                else if (obj is float)
                    nb.Write((float)obj);
                else if (obj is long)
                    nb.Write((long)obj);
                else if (obj is Enum)
                    nb.Write(Convert.ToInt64(obj));
                else if (obj is Vector2)
                {
                    nb.Write(((Vector2)obj).X);
                    nb.Write(((Vector2)obj).Y);
                }
                else if (obj is Angle1)
                    nb.Write(((Angle1)obj).data);
                else if (obj is DateTime)
                    nb.Write(((DateTime)obj).ToBinary());
            }
            else
            {
                // Handles ref datatype cases
                if (obj is string)
                {
                    // Encode the string in UTF-8, and store the length followed by the data
                    nb.Write((string)obj);
                }
                else if (obj is Array)
                {
                    // This is done so that we can know how much memory to pre-allocate
                    //  when we go to deserialize the whole thing
                    Array arr = obj as Array;
                    nb.Write(arr.Length);

                    foreach (object o in arr)
                    {
                        // Elements are serialized recursively with the same sharing flag; one
                        // element that cannot be encoded makes the whole array null.
                        byte[] elementBytes = SerializeValue(o, shareObjects);
                        if (elementBytes == null)
                            return null;

                        // Each element is framed by its byte length. For example, the int array
                        // {5, 7} becomes 2, then 4 followed by four bytes, then 4 followed by four
                        // bytes.
                        nb.Write(elementBytes.Length);
                        nb.Write(elementBytes);
                    }
                }
                else
                {
                    // Generic object.  Write out its GUID, and if it has no 
                    //  GUID and we are shareObjects, publish it
                    if (obj == null)
                    {
                        // A null reference is sent as ShareGUID.Null in place of an object GUID.
                        nb.Write(ShareGUID.Null.data);
                    }
                    else
                    {
                        // Reference identity decides whether the object is registered; if it is
                        // not and sharing is on, it is published before its GUID is written.
                        ObjectData od = FindObjectData(obj);
                        if (od == null)
                            if (shareObjects)
                                od = PublishRefType(obj);
                            else
                                return null;

                        // Only the GUID goes into this value; the object's own contents travel as
                        // its members' updates.
                        nb.Write(od.GUID.data);
                    }
                }
            }

            return nb.ToArray();
        }

        // Helper Methods
        public System.Type FindType(string assemblyQualifiedName)
        {
            Type t = cachedTypes.FirstOrDefault(ct => ct.AssemblyQualifiedName == assemblyQualifiedName);

            if (t != null)
                return t;

            // Only ShareLib's types and those of assemblies built on it are created from the network
            t = System.Type.GetType(assemblyQualifiedName);
            string shareLib = typeof(ShareViewer).Assembly.FullName;
            if (t != null && t.Assembly.FullName != shareLib && !t.Assembly.GetReferencedAssemblies().Any(a => a.FullName == shareLib))
                return null;
            return t;
        }

        public ObjectData FindObjectData(object obj)
        {
            // Compares by reference, so an equal but distinct object is not found, and a freshly
            // boxed value never matches.
            return sharedObjects.FirstOrDefault(o => o.obj == obj);
        }

        public ObjectData FindObjectData(ShareGUID guid)
        {
            return sharedObjects.FirstOrDefault(o => o.GUID == guid);
        }

        public ValueTypeData FindFieldData(ShareGUID guid)
        {
            return sharedFields.FirstOrDefault(f => f.GUID == guid);
        }

        // Used internally to create a ShareGUID for an object
        protected ObjectData PublishRefType(object obj)
        {
            if (myClientId < 0)
                throw new Exception("Cannot share an object before we have been assigned a client ID");

            // Publishing twice returns the existing record and mints no new GUIDs.
            if (sharedObjects.Any(o => o.obj == obj))
                return FindObjectData(obj);

            ObjectData ret = new ObjectData();
            // With client id 3 and counter 1, an object with two eligible fields and one property
            // gets (3,1). Its members get (3,2), (3,3) and (3,4), and the counter ends at 5.
            ret.GUID = new ShareGUID(myClientId, nextObjectId);
            nextObjectId++;

            ret.obj = obj;
            // Registered before the member walk and Flush, so a member that refers back to this
            // object finds it instead of publishing it again.
            sharedObjects.Add(ret);

            // Linking the viewer lets SharedObject members such as myGUID, and ShareList's
            // forwarding, reach this registry.
            if (obj is SharedObject)
            {
                ((SharedObject)obj).shareViewer = this;
            }

            // The filter below must match HandleNewRefType's exactly, because receivers pair GUIDs
            // with members by position.
            FieldInfo[] fields = obj.GetType().GetFields();
            foreach (FieldInfo field in fields)
            {
                // Skip fields of the wrong type
                if (field.IsInitOnly || field.IsLiteral || field.IsStatic
                    || field.GetCustomAttributes(false).Any(a => a is ShareIgnore))
                    continue;

                FieldData fd = new FieldData();
                fd.GUID = new ShareGUID(myClientId, nextObjectId);
                nextObjectId++;
                fd.parent = ret;
                fd.field = field;

                // Only a ShareContract naming Unreliable moves a field to the unreliable channel;
                // every other field, and every property, stays Reliable.
                if (field.GetCustomAttributes(false).Any(a => a is ShareContract && ((ShareContract)a).ShareType == ShareType.Unreliable))
                    fd.shareType = ShareType.Unreliable;
                else
                    fd.shareType = ShareType.Reliable;

                ret.fields.Add(fd);
                sharedFields.Add(fd);
            }

            PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                // Read-only properties such as Count and myGUID are skipped.
                if (!property.CanRead || !property.CanWrite
                    || property.GetCustomAttributes(false).Any(a => a is ShareIgnore))
                    continue;

                PropertyData pd = new PropertyData();
                pd.GUID = new ShareGUID(myClientId, nextObjectId);
                nextObjectId++;
                pd.parent = ret;
                pd.property = property;

                ret.fields.Add(pd);
                sharedFields.Add(pd);
            }

            PublishRefTypeMessage prtm = new PublishRefTypeMessage();
            prtm.typeAssemblyQualifiedName = ret.obj.GetType().AssemblyQualifiedName;
            prtm.objectGUID = ret.GUID;
            // GUIDs are listed fields first, then properties, matching the order the receiver
            // walks.
            prtm.fieldGUIDs = ret.fields.Select(f => f.GUID).ToArray();

            // Because this goes on the unordered channel, member updates can arrive first;
            // receivers buffer those in waitingUpdates.
            BroadcastObject(prtm, NetChannel.ReliableUnordered);

            log.LogMessage("Published ref type: " + obj.GetType().Name);

            // Now flush to make sure the objects are in sync for stuff like lists
            Flush(obj);

            return ret;
        }


        /// <summary>
        /// Sends out obj's current state. An unregistered object is published, which calls Flush
        /// again and so sends its initial values. A registered one sends updates only for members
        /// whose bytes differ from those last sent.
        /// </summary>
        public void Flush(object obj)
        {
            // Find this object and its field list.
            // If it doesn't exist, create it
            ObjectData od = FindObjectData(obj);
            if (od == null)
            {
                od = PublishRefType(obj);
            }
            else
            {
                // Only the owning client may flush a list
                if (obj is BaseShareList)
                {
                    if (od.GUID.ClientID != this.myClientId)
                        throw new Exception("Tried to flush a list the client did not own");
                }

                // Go through the field list, and send out any updates that need it
                foreach (ValueTypeData f in od.fields)
                {
                    // Serializing with sharing on publishes any object a member points to before
                    // its GUID goes out in this update.
                    byte[] newData = SerializeValue(f.Value, true);
                    // lastSentValue starts empty, so the first pass sends members with non-empty
                    // bytes and later passes send only changes.
                    if (!Tools.SameBytes(f.lastSentValue, newData))
                    {
                        UpdateValueTypeMessage fum = new UpdateValueTypeMessage();
                        // The receiver drops any update stamped earlier than the last one it
                        // applied to that member.
                        fum.time = DateTime.Now;
                        fum.GUID = f.GUID;
                        fum.data = newData;
                        log.LogMessage("Sent value type update: " + f.parent.obj.GetType().Name + ": " + f.Name);

                        if (f.shareType == ShareType.Reliable)
                            BroadcastObject(fum, NetChannel.ReliableUnordered);
                        else if (f.shareType == ShareType.Unreliable)
                            BroadcastObject(fum, NetChannel.Unreliable);

                        // Recorded only after sending, so an unchanged value is not resent on the
                        // next Flush.
                        f.lastSentValue = fum.data;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a local copy of an object published by another peer and registers it and its
        /// members under the sender's GUIDs. It then retries buffered updates that may now have a
        /// member to land on.
        /// </summary>
        public void HandleNewRefType(PublishRefTypeMessage nsom)
        {
            System.Type t = FindType(nsom.typeAssemblyQualifiedName);
            if (t == null)
                throw new Exception("Got a type I am unaware of");

            // Needs a public parameterless constructor; the new object keeps its default values
            // until updates arrive.
            object o = Activator.CreateInstance(t);

            if (o is SharedObject)
            {
                ((SharedObject)o).shareViewer = this;
            }

            ObjectData od = new ObjectData();
            od.obj = o;
            od.GUID = nsom.objectGUID;

            sharedObjects.Add(od);

            // index walks fieldGUIDs in the publisher's order, fields first and then properties
            // with the same filters, so both sides need the same type definition.
            int index = 0;
            FieldInfo[] fields = o.GetType().GetFields();
            foreach (FieldInfo field in fields)
            {
                // Skip fields of the wrong type
                if (field.IsInitOnly || field.IsLiteral || field.IsStatic
                    || field.GetCustomAttributes(false).Any(a => a is ShareIgnore))
                    continue;

                FieldData fd = new FieldData();
                fd.GUID = nsom.fieldGUIDs[index];
                index++;
                fd.parent = od;
                fd.field = field;

                if (field.GetCustomAttributes(false).Any(a => a is ShareContract && ((ShareContract)a).ShareType == ShareType.Unreliable))
                    fd.shareType = ShareType.Unreliable;
                else
                    fd.shareType = ShareType.Reliable;

                od.fields.Add(fd);
                sharedFields.Add(fd);
            }

            PropertyInfo[] properties = o.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                if (!property.CanRead || !property.CanWrite
                    || property.GetCustomAttributes(false).Any(a => a is ShareIgnore))
                    continue;

                PropertyData pd = new PropertyData();
                pd.GUID = nsom.fieldGUIDs[index];
                index++;
                pd.parent = od;
                pd.property = property;

                od.fields.Add(pd);
                sharedFields.Add(pd);
            }

            log.LogMessage("Got a new object: " + o.GetType().Name);

            // Try processing pending updates
            foreach (var fum in waitingUpdates)
            {
                // Applied updates leave the buffer, while those still waiting stay for a later
                // object.
                if (ProcessValueUpdate(fum) == ValueUpdateStatus.Success)
                {
                    waitingUpdates.Remove(fum);
                }
            }
        }

        /// <summary>
        /// Applies an incoming member update, or keeps it in waitingUpdates when its member or a
        /// referenced object is not known yet.
        /// </summary>
        public void HandleValueUpdate(UpdateValueTypeMessage fum)
        {
            ValueUpdateStatus vus = ProcessValueUpdate(fum);
            if (vus != ValueUpdateStatus.Success)
            {
                // Buffer it for reprocessing when we get the missing object
                waitingUpdates.Add(fum);
            }
        }

        /// <summary>
        /// Success also covers updates discarded as stale; both waiting states cause buffering.
        /// </summary>
        public enum ValueUpdateStatus { Success, WaitingForField, WaitingForObject }

        // Called by HandleValueUpdate and HandleNewRefType
        public ValueUpdateStatus ProcessValueUpdate(UpdateValueTypeMessage fum)
        {
            // An unknown GUID means the owning object's publish message has not been handled yet.
            ValueTypeData fd = FindFieldData(fum.GUID);

            if (fd == null)
            {
                return ValueUpdateStatus.WaitingForField;
            }

            log.LogMessage("Got a field update: " + fd.parent.obj.GetType().Name + ": " + fd.Name);

            // Verify that it is the latest
            if (fum.time < fd.lastUpdated)
            {
                // Reported as Success so the stale update is dropped rather than buffered.
                log.DebugMessage("Old field update; discarding");
                return ValueUpdateStatus.Success; // Done as far as we are concerned
            }

            // Deserialize and set
            object ret;
            // If deserialization is still waiting, nothing is set and lastUpdated is unchanged, so
            // a later retry is still accepted.
            ValueUpdateStatus vs = DeserializeValueType(fd.Type, fum.data, out ret);
            if(vs == ValueUpdateStatus.Success)
            {
                fd.Value = ret;
                fd.lastUpdated = fum.time;
            }

            return vs;
        }

        [ShareRPC]
        public void Test(ShareClient a, ShareClient b)
        {

        }

        public void DoTest()
        {
            InvokeRPC(0, this, "Test", null);
        }

        /// <summary>
        /// Sends a call to a method on target, which must already be registered here; the client
        /// whose id is given runs it when the message reaches it.
        /// </summary>
        public void InvokeRPC(int targetClientId, object target, string methodName, params object[] args)
        {
            InvokeRPCMessage irm = new InvokeRPCMessage();
            irm.methodName = methodName;
            irm.targetClientId = targetClientId;

            irm.targetObject = FindObjectData(target).GUID;

            irm.serializedArguments = new byte[args.Length][];
            for (int i = 0; i < args.Length; i++)
            {
                // Arguments use the same encoding as member values with sharing on, so an
                // unregistered object argument is published first.
                irm.serializedArguments[i] = SerializeValue(args[i], true);
            }
            
            SendObject(irm, targetClientId, NetChannel.ReliableUnordered);
        }

        /// <summary>
        /// Runs an RPC addressed to an object known here, after finding a matching ShareRPC method
        /// and decoding each argument for its parameter type.
        /// </summary>
        public void ProcessRPC(InvokeRPCMessage irm)
        {
            ObjectData od = FindObjectData(irm.targetObject);
            if (od == null)
            {
                log.RecoverableError("Got an RPC call for an unknown object");
                return;
            }
            object o = od.obj;

            // Find appropriate method; only those marked ShareRPC may be called
            MethodInfo mi = null;

            // The first public method with the right name, argument count and ShareRPC mark wins,
            // so overloads with equal parameter counts resolve to whichever GetMethods lists
            // first.
            foreach (MethodInfo m in o.GetType().GetMethods())
            {
                if (m.Name == irm.methodName && m.GetParameters().Length ==
                    irm.serializedArguments.Length && m.IsDefined(typeof(ShareRPC), true))
                {
                    mi = m;
                    break;
                }
            }

            if (mi == null)
            {
                log.RecoverableError("Got an RPC call for a method that cannot be called: " + irm.methodName);
                return;
            }

            // Deserialize arguments
            object[] args = new object[irm.serializedArguments.Length];
            for (int i = 0; i < args.Length; i++)
            {
                ValueUpdateStatus vus = DeserializeValueType(mi.GetParameters()[i].ParameterType, irm.serializedArguments[i], out args[i]);
                // A call whose argument cannot be decoded yet is logged and dropped, not buffered
                // the way updates are.
                if (vus != ValueUpdateStatus.Success)
                {
                    log.RecoverableError("Got an RPC call whose argument has not arrived: " + irm.methodName);
                    return;
                }
            }

            // Call
            mi.Invoke(o, args);

            log.LogMessage("Got RPC call for " + o.GetType().Name + ":" + mi.Name);

        }
    }
}
