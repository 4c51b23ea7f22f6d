// Stands in for UnityEngine.Events: events that really dispatch, with "persistent" listeners (what the inspector wires,
// set by the host's scene table) that Instantiate copies, and runtime listeners that it does not.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> persistent = new List<Delegate>();
        protected readonly List<Delegate> listeners = new List<Delegate>();

        // Inspector wiring: the call is kept when the owning object is instantiated (its target remapped to the copy).
        public void AddPersistentListener(Delegate call)
        {
            persistent.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        protected IEnumerable<Delegate> Calls()
        {
            List<Delegate> all = new List<Delegate>(persistent);
            all.AddRange(listeners);
            return all;
        }

        internal UnityEventBase CloneWith(Func<Object, Object> remap)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate call in persistent)
            {
                Object target = call.Target as Object;
                copy.persistent.Add(target == null ? call : Delegate.CreateDelegate(call.GetType(), remap(target), call.Method));
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls())
            {
                if (call is UnityAction<T0> typed)
                {
                    typed(arg0);
                }
                else
                {
                    ((UnityAction)call)();
                }
            }
        }
    }
}
