// Stand-in for Unity's ScriptableObject (UnityEngine): a data object; CreateInstance sends Awake and OnEnable.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => Create(type, null);

        // A loaded asset gets its data (`load`) before Awake and OnEnable, as Unity loads it.
        internal static ScriptableObject Create(Type type, Action<ScriptableObject> load)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            UnityHost.Register(so);
            load?.Invoke(so);
            UnityHost.Send(so, "Awake");
            UnityHost.Send(so, "OnEnable");
            return so;
        }
    }
}
