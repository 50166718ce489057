// Stand-in for Unity's UnityEvent and UnityAction (UnityEngine.Events): persistent listeners (the ones a scene or
// prefab wires; cloned by Instantiate onto the clones) and runtime listeners (AddListener; not cloned).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> persistent = new List<Delegate>();
        internal readonly List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners() => runtime.Clear();

        // The calls to make now: a listener whose target object was destroyed is skipped, as in Unity.
        protected IEnumerable<Delegate> Calls() => persistent.Concat(runtime).ToList().Where(d => !(d.Target is Object o) || o);

        internal UnityEventBase CloneFor(IDictionary<Object, Object> map)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in persistent)
                e.persistent.Add(d.Target is Object o && map.TryGetValue(o, out var c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d);
            return e;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void RemoveListener(UnityAction call) => runtime.RemoveAll(d => d.Equals(call));
        public void Invoke() { foreach (UnityAction d in Calls()) d(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void RemoveListener(UnityAction<T0> call) => runtime.RemoveAll(d => d.Equals(call));
        public void Invoke(T0 arg0)
        {
            foreach (var d in Calls())
                if (d is UnityAction<T0> a) a(arg0); else ((UnityAction)d)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => runtime.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => runtime.RemoveAll(d => d.Equals(call));
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in Calls())
                if (d is UnityAction<T0, T1> a) a(arg0, arg1); else ((UnityAction)d)();
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // How run/ wires what a scene or prefab wires in Unity's inspector.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.persistent.Add(call);
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.persistent.Add(call);
    }
}
