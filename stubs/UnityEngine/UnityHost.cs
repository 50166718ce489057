// Not a Unity API: plays Unity's part for run/ and the tests. Keeps the live objects, sends Unity's messages
// (found by reflection, any visibility, up the class hierarchy), runs the frame loop, coroutines, Invoke and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// Plays Unity's player loop for run/ and the tests (not a Unity API).
    public static class UnityHost
    {
        /// <summary>
        /// Each Step moves unscaled time by this fixed thirtieth of a second, where Unity's frame
        /// time follows real time.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<Func<bool>> pollers = new List<Func<bool>>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal sealed class Invocation { public MonoBehaviour target; public string method; public float due; }

        public static bool quitRequested { get; internal set; }
        public static Vector3 mousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
        public static IEnumerable<GameObject> AllObjects => objects.Where(g => !g.destroyed).ToList();
        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void PressButton(string name) => Input.PressButton(name);
        public static void SetAxis(string name, float value) => Input.SetAxis(name, value);

        public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }
        public static void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds - FrameTime / 2;
            while (Time.unscaledTime < end && !quitRequested) Step();
        }

        public static void Step()
        {
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.unscaledDeltaTime = FrameTime;
            Time.time += Time.deltaTime;
            Time.unscaledTime += FrameTime;
            Time.frameCount++;
            Input.BeginFrame();
            foreach (var p in pollers.ToList()) if (p()) pollers.Remove(p);

            foreach (var b in behaviours.ToList())
                if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
            // The player has the focus from its first frame on.
            if (Time.frameCount == 1)
                foreach (var b in behaviours.Where(b => b.isActiveAndEnabled).ToList()) Call(b, FindMethod(b.GetType(), "OnApplicationFocus", 1), new object[] { true });
            // Start, Update and LateUpdate are the only per-frame messages sent. FixedUpdate,
            // which Unity calls at its fixed timestep, is never sent.
            foreach (var b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (var c in coroutines.ToList())
                if (!c.done && !(c.waitingOn is WaitForEndOfFrame) && Ready(c)) Advance(c);
            foreach (var i in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (i.target) Call(i.target, FindMethod(i.target.GetType(), i.method, 0), null);
            }
            foreach (var b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            foreach (var c in coroutines.Where(c => c.waitingOn is WaitForEndOfFrame).ToList())
                if (!c.done) Advance(c);
            foreach (var d in pendingDestroys.ToList())
            {
                pendingDestroys.Remove(d);
                DestroyNow(d);
            }
            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (var g in objects.ToList()) if (g.transform.parent == null) DestroyNow(g);
            // assets (ScriptableObjects) outlive the scene, as they outlive a scene load in Unity
            objects.Clear(); assets.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroys.Clear(); invokes.Clear(); pollers.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0; Time.timeScale = 1; Time.frameCount = 0;
            Input.Clear();
            Resources.Clear();
            FMODUnity.RuntimeManager.Clear();
            Debug.unityLogger.logEnabled = true;
            SceneManagement.SceneManager.Clear();
            quitRequested = false;
        }

        // --- objects ---
        internal static void Register(GameObject g) => objects.Add(g);
        internal static void Register(ScriptableObject s) { assets.Add(s); SerializedData.FillDefaults(s); }
        internal static List<GameObject> Roots() => objects.Where(g => !g.destroyed && g.transform.parent == null).ToList();
        internal static IEnumerable<Object> LiveObjects() =>
            objects.Where(g => !g.destroyed).SelectMany(g => g.components.Prepend<Object>(g)).Concat(assets).ToList();

        internal static void Attach(GameObject g, Component c)
        {
            c.go = g;
            if (c is RectTransform rt && g.components.Count > 0)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
                var old = g.transform;
                rt.parentT = old.parentT; rt.children.AddRange(old.children);
                rt.localPos = old.localPos; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
                foreach (var child in rt.children) child.parentT = rt;
                if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
                g.components[0] = rt;
                old.destroyed = true;
                return;
            }
            g.components.Add(c);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                SerializedData.FillDefaults(mb);
                if (g.activeInHierarchy) { Awake(mb); Enable(mb); }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject g:
                    var tree = Subtree(g, false).ToList();
                    foreach (var c in tree.SelectMany(x => x.components).OfType<MonoBehaviour>().ToList()) Disable(c);
                    foreach (var c in tree.SelectMany(x => x.components).OfType<MonoBehaviour>().ToList()) Stop(c);
                    foreach (var x in tree)
                    {
                        x.destroyed = true;
                        foreach (var c in x.components) c.destroyed = true;
                        objects.Remove(x);
                    }
                    g.transform.parentT?.children.Remove(g.transform);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) { Disable(mb); Stop(mb); }
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
                case ScriptableObject s:
                    Send(s, "OnDisable");
                    Send(s, "OnDestroy");
                    s.destroyed = true;
                    assets.Remove(s);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        // This object and every descendant, with inactive ones; onlyActiveSelf stops at objects set inactive.
        static IEnumerable<GameObject> Subtree(GameObject g, bool onlyActiveSelf)
        {
            yield return g;
            foreach (var t in g.transform.children.ToList())
                if (!onlyActiveSelf || t.gameObject.active)
                    foreach (var x in Subtree(t.gameObject, onlyActiveSelf)) yield return x;
        }

        // Stops a behaviour for good: coroutines, invokes, OnDestroy.
        static void Stop(MonoBehaviour b)
        {
            StopCoroutines(b, c => true);
            invokes.RemoveAll(i => i.target == b);
            behaviours.Remove(b);
            if (b.awoken) Send(b, "OnDestroy");
        }

        // --- messages ---
        internal static void ActivationChanged(GameObject g, bool nowActive)
        {
            if (nowActive)
            {
                // An Awake may deactivate objects: those (and their children) wait for their next activation.
                foreach (var x in Subtree(g, true))
                    foreach (var c in x.components.OfType<MonoBehaviour>().ToList())
                        if (x.activeInHierarchy) { Awake(c); Enable(c); }
            }
            else
            {
                foreach (var x in Subtree(g, true).ToList())
                    foreach (var c in x.components.OfType<MonoBehaviour>().ToList())
                    {
                        Disable(c);
                        StopCoroutines(c, co => true);
                    }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.go == null || !b.go.activeInHierarchy) return;
            if (b.enabled) { Awake(mb); Enable(mb); } else Disable(mb);
        }

        static void Awake(MonoBehaviour c) { if (c.awoken) return; c.awoken = true; Send(c, "Awake"); }
        static void Enable(MonoBehaviour c)
        {
            if (c.enableSent || !c.enabled || !c.go.activeInHierarchy || c.destroyed) return;
            c.enableSent = true;
            Send(c, "OnEnable");
        }
        static void Disable(MonoBehaviour c)
        {
            if (!c.enableSent) return;
            c.enableSent = false;
            Send(c, "OnDisable");
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
            return methods[(type, name, args)] = m;
        }

        internal static void Send(Object target, string message)
        {
            var m = FindMethod(target.GetType(), message, 0);
            if (m != null) Call(target, m, null);
        }

        // Calls a message or Invoke; an exception is logged and the frame goes on, as in Unity.
        static void Call(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.HostException(ex.InnerException); }
        }

        // --- coroutines and Invoke ---
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner && which(c)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.yieldFrame >= Time.frameCount) return false;
            switch (c.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= c.resumeTime;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested, at once.
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.HostException(e); Finish(c); return; }
                if (!more) { c.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = top.Current;
                c.yieldFrame = Time.frameCount;
                if (c.waitingOn is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
                return;
            }
        }

        // Background work (loads, web requests) is checked at the start of every frame until it reports done.
        internal static void Poll(Func<bool> done) => pollers.Add(done);
        internal static T NextFrame<T>(T op) where T : AsyncOperation
        {
            int frame = Time.frameCount;
            // Every operation passed in here reports done on the first frame after it is made. In
            // Unity a load finishes whenever its work does, which may take several frames.
            Poll(() => Time.frameCount > frame && (op.isDone = true));
            return op;
        }

        // A coroutine waiting on this one goes on at once, as in Unity.
        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            foreach (var w in coroutines.Where(w => w.waitingOn == c && w.yieldFrame < Time.frameCount).ToList()) Advance(w);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time) =>
            invokes.Add(new Invocation { target = target, method = method, due = Time.time + time });

        // --- Instantiate ---
        internal static Object Clone(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                SerializedData.Copy(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                assets.Add(copy);
                Send(copy, "Awake");
                Send(copy, "OnEnable");
                return copy;
            }
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(source, map);
            root.active = false;
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) SerializedData.Copy(c, pair.Value, map);
            root.name = source.name + "(Clone)";
            var t = root.transform;
            if (instantiateInWorldSpace) { t.position = source.transform.position; t.rotation = source.transform.rotation; t.localScale = source.transform.lossyScale; }
            if (parent != null) t.SetParent(parent, instantiateInWorldSpace);
            root.SetActive(source.active);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name) { active = false, tag = source.tag };
            map[source] = g;
            if (source.transform is RectTransform srt)
            {
                var rt = new RectTransform { anchorMin = srt.anchorMin, anchorMax = srt.anchorMax, pivot = srt.pivot, anchoredPosition = srt.anchoredPosition, sizeDelta = srt.sizeDelta };
                Attach(g, rt);
            }
            var t = g.transform;
            t.localPos = source.transform.localPos; t.localRotation = source.transform.localRotation; t.localScale = source.transform.localScale;
            map[source.transform] = t;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).isEnabled = b.isEnabled;
                Attach(g, copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.parentT = t;
                t.children.Add(cg.transform);
                cg.active = child.gameObject.active;
            }
            return g;
        }
    }
}
