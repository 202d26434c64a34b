/*
 * Holds delegates paired with integer priorities and invokes them in ascending priority order when
 * Fire is called. The list is sorted again after each add, and ArrayList.Sort is unstable, so
 * delegates with equal priority have no guaranteed order.
 */
using System;
using System.Collections;

namespace MelsaTor
{
    public class PrioritizedEvent<DelegateType>
    {
        protected class PrioritizedDelegate : IComparable
        {
            public Delegate d;
            public int priority;

            public PrioritizedDelegate(Delegate d, int priority)
            {
                this.d = d;
                this.priority = priority;
            }

            public int CompareTo(object other)
            {
                return priority.CompareTo(((PrioritizedDelegate)other).priority);
            }
        }

        ArrayList delegates = new ArrayList();

        public void AddDelegate(DelegateType d, int priority)
        {
            // Casting through object lets the generic type convert to Delegate; a non-delegate
            // DelegateType throws InvalidCastException here.
            delegates.Add(new PrioritizedDelegate((Delegate)(object)d, priority));
            delegates.Sort();
        }

        public void Fire(params object[] args)
        {
            for (int i = 0; i < delegates.Count; i++)
            {
                ((PrioritizedDelegate)delegates[i]).d.DynamicInvoke(args);
            }
        }
    }
}
