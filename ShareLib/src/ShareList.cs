/*
 * Keeps a list of T in step across peers. Only the client whose id is inside the list's GUID
 * changes its local copy and then flushes it, while other peers forward each change to that owner
 * as an RPC. The contents travel as the readable and writable objects property, a T array, and
 * read-only members query the local copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace ShareLib
{
    public class ShareList<T> : BaseShareList, IList<T>
    {
        /// <summary>
        /// This is the shared member that carries the whole list: Flush reads it as an array, and a
        /// received update replaces the list through the setter. A null array makes ToList throw.
        /// </summary>
        [ShareInclude]
        public T[] objects
        {
            get { return list.ToArray(); }
            set { list = value.ToList(); }
        }

        /// <summary>
        /// Boxes each element into an object array so BaseShareList callers need not know T.
        /// </summary>
        public override object[] GetObjects()
        {
            return (from T t in list
                    select (object)t).ToArray();
        }

        /// <summary>
        /// Replaces the whole list without flushing; an element that cannot be cast to T throws.
        /// </summary>
        public override void SetObjects(object[] objects)
        {
            list = (from object o in objects
                    select (T)o).ToList();
        }

        // Methods that modify the list are modified to call into the callbacks 
        //  for network access
        [ShareRPC]
        public void Add(T item)
        {
            // The ownership test needs this list registered with a viewer, because myGUID is
            // looked up there.
            if (myGUID.ClientID == shareViewer.myClientId)
            {
                list.Add(item);
                // Flushing right after the change broadcasts the new objects array to the other
                // peers.
                shareViewer.Flush(this);
            }
            else
            {
                // Non-owners leave their copy alone; the change appears here only when the owner's
                // flushed update arrives.
                shareViewer.InvokeRPC(myGUID.ClientID, this, "Add", item);
            }

        }

        [ShareRPC]
        public bool Remove(T item)
        {
            if (myGUID.ClientID == shareViewer.myClientId)
            {
                bool ret = list.Remove(item);
                shareViewer.Flush(this);

                return ret;
            }
            else
            {
                shareViewer.InvokeRPC(myGUID.ClientID, this, "Remove", item);

                // We return false as a default because we cannot return a 
                //  value in time.
                return false;
            }
        }


        // Generated helpers
        public override string ToString()
        {
            // For example, a list holding 4 and 9 gives "ShareList<Int32>: 2 item(s)", then "0: 4"
            // and "1: 9" on separate lines.
            string ret = "";

            ret += "ShareList<" + typeof(T).Name + ">: " + list.Count + " item(s)";

            for (int i = 0; i < list.Count; i++)
                ret += "\n" + i + ": " + list[i].ToString();

            return ret;
        }

        // Boring generated stuff:

        [ShareIgnore]
        protected List<T> list = new List<T>();

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        [ShareRPC]
        public void Insert(int index, T item)
        {
            if (myGUID.ClientID == shareViewer.myClientId)
            {
                list.Insert(index, item);
                shareViewer.Flush(this);
            }
            else
            {
                // Sent as two arguments, so the owner's ProcessRPC matches the two-parameter
                // Insert; the index applies to the owner's copy, which may differ from this one.
                shareViewer.InvokeRPC(myGUID.ClientID, this, "Insert", index, item);
            }
        }

        [ShareRPC]
        public void RemoveAt(int index)
        {
            if (myGUID.ClientID == shareViewer.myClientId)
            {
                list.RemoveAt(index);
                shareViewer.Flush(this);
            }
            else
            {
                shareViewer.InvokeRPC(myGUID.ClientID, this, "RemoveAt", index);
            }
        }

        /// <summary>
        /// Marked ShareIgnore so the indexer is not synced as a property; setting by index throws,
        /// so changes go through Insert and RemoveAt.
        /// </summary>
        [ShareIgnore]
        public T this[int index]
        {
            get
            {
                return list[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void Clear()
        {
            // Iterates a snapshot because Remove changes list on the owner; on other peers each
            // item becomes its own Remove RPC.
            foreach (T t in list.ToArray())
                Remove(t);
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
