// Stand-in for Unity's AndroidJavaClass (UnityEngine): there is no Java here; calls answer the default value.
using System;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        public AndroidJavaClass(string className) { }
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public void Dispose() { }
    }
}
