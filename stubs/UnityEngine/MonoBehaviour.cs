// Stand-in for Unity's MonoBehaviour (UnityEngine): coroutines and Invoke, run by UnityHost's frame loop.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => UnityHost.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => UnityHost.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => UnityHost.StopCoroutines(this, c => c.routine == routine);
        // Stops only coroutines started by name, and the game starts none by name.
        public void StopCoroutine(string methodName) { }
        public void StopAllCoroutines() => UnityHost.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => UnityHost.AddInvoke(this, methodName, time);
        public void CancelInvoke() => UnityHost.invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => UnityHost.invokes.RemoveAll(i => i.target == this && i.method == methodName);
    }

    // Yield instructions understood by the coroutine runner in UnityHost.
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object waitingOn;
        internal int yieldFrame;
        internal float resumeTime;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    // An operation that finishes later (scene loads, asset bundle loads, web requests); coroutines poll isDone.
    public class AsyncOperation : YieldInstruction
    {
        bool finished;
        public bool isDone { get => finished; internal set => finished |= value; }
        /// <summary>
        /// Only 0 or 1 here; Unity's progress also passes through values in between while the
        /// operation runs.
        /// </summary>
        public float progress => finished ? 1f : 0f;
    }
}
