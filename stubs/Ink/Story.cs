// Stands in for ink's Ink.Runtime.Story: the compiled story runs in inkjs (its dist/ink.js, embedded in this assembly)
// inside Jint, one engine per story. Values cross as ink's int, float, string, bool and list. Besides stock ink it has
// the game's own members: ChooseChoice(Choice), _externals, visitCounts and divertsFromMainContainer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acornima.Ast;
using Jint;
using Jint.Native;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace Ink.Runtime
{
    public class Story : Object
    {
        public delegate object ExternalFunction(object[] args);

        public delegate void VariableObserver(string variableName, object newValue);

        static readonly Prepared<Script> inkjs =
            Engine.PrepareScript(new StreamReader(typeof(Story).Assembly.GetManifestResourceStream("ink.js")).ReadToEnd());

        // Run once in each engine after ink.js. It reaches ink's value classes through a float it pushes, lets them pass
        // through Value.Create (so a float from C# stays a float, also in a save), hands external functions the values
        // as ink typed them, and writes the game's own members on inkjs' Story and StoryState.
        static readonly Prepared<Script> glue = Engine.PrepareScript("""
            (function (json, external, onError) {
                var s = new inkjs.Story(json), S = inkjs.Story.prototype, St = Object.getPrototypeOf(s.state);
                s.state.PassArgumentsToEvaluationStack([0.5]);
                var F = s.state.PopEvaluationStack().constructor, A = F;
                while (!Object.prototype.hasOwnProperty.call(A, "Create")) A = Object.getPrototypeOf(A);
                var create = A.Create, call = S.CallExternalFunction;
                A.Create = function (v, t) { return v instanceof A ? v : create(v, t); };
                St.PassArgumentsToEvaluationStack = function (args) {
                    for (var v of args || []) this.PushEvaluationStack(A.Create(v));
                };
                // a saved whole float is written "2.0", as inkjs reads floats back, not "2"
                var writeJson = St.WriteJson, W;
                St.WriteJson = function (w) { W = Object.getPrototypeOf(w); };
                s.state.ToJson();
                St.WriteJson = writeJson;
                var writeFloat = W.WriteFloat, toString = W.toString;
                W.WriteFloat = function (v) {
                    if (!Number.isSafeInteger(v) || v < 0) return writeFloat.call(this, v);
                    this.StartNewObject(false);
                    this._addToCurrentObject("\u0001" + v);
                };
                W.toString = function () { return toString.call(this).replace(/"\\u0001(\d+)"/g, "$1.0"); };
                // a bound function is called at once inside a string (choice text, "…{f()}…"), else never while
                // ink looks ahead past a newline, so that it runs once
                S.CallExternalFunction = function (name, n) {
                    var f = this._externals.get(name), stack = this.state.evaluationStack;
                    if (f) f.lookAheadSafe = this.state.inStringEvaluation;
                    this._args = stack.slice(stack.length - n);
                    return call.call(this, name, n);
                };
                S.ChooseChoice = function (c) {
                    this.state.callStack.currentThread = c.threadAtGeneration;
                    this.ChoosePath(c.targetPath);
                };
                Object.defineProperty(S, "visitCounts", { get: function () { return Array.from(this.state._visitCounts); } });
                Object.defineProperty(S, "divertsFromMainContainer", { get: function () {
                    return Array.from(this.mainContentContainer.namedContent.keys()).filter(function (k) { return k != "global decl"; });
                } });
                St.IncrementVisitCount = function (path) { this._visitCounts.set(path, this.VisitCountAtPathString(path) + 1); };
                St.ResetVisitCount = function () { this._visitCounts.clear(); };
                s.onError = onError;
                return {
                    story: s,
                    variables: Array.from(s.state.variablesState._globalVariables.keys()),
                    float: function (x) { return new F(x); },
                    list: function (names) {
                        var l = new inkjs.InkList();
                        for (var n of names) l = l.Union(inkjs.InkList.FromString(n, s));
                        return l;
                    },
                    names: function (l) { return l.orderedItems.map(function (i) { return i.Key.fullName; }); },
                    bind: function (name) {
                        s.BindExternalFunctionGeneral(name, function () { return external(name, s._args); }, false);
                    }
                };
            })
            """);

        readonly Engine engine = new Engine();
        internal readonly JsValue js;
        readonly JsValue mkFloat, mkList, listNames, bind, cont;

        public Dictionary<string, ExternalFunction> _externals = new Dictionary<string, ExternalFunction>();
        public VariablesState variablesState { get; }
        public StoryState state { get; }
        public List<string> currentErrors { get; } = new List<string>();
        public List<string> currentWarnings { get; } = new List<string>();

        public Story(string json)
        {
            // Every error and warning inkjs reports goes through the onError handler passed below
            // and stays in currentErrors or currentWarnings until ResetErrors. In ink, a story
            // with no onError handler throws a StoryException for them instead.
            engine.Execute(inkjs);
            // inkjs' compiler starts its JSON with a byte order mark, which JSON.parse refuses
            var g = Invoke(engine.Evaluate(glue), JsValue.Undefined, json.TrimStart('\uFEFF'),
                new ClrFunction(engine, "external", (_, a) => External(a[0].AsString(), a[1].AsArray())),
                new ClrFunction(engine, "onError", (_, a) =>
                {
                    (a[1].AsNumber() == 2 ? currentErrors : currentWarnings).Add(a[0].AsString());
                    return JsValue.Undefined;
                }));
            js = g.Get("story");
            mkFloat = g.Get("float");
            mkList = g.Get("list");
            listNames = g.Get("names");
            bind = g.Get("bind");
            cont = js.Get("Continue");
            variablesState = new VariablesState(this, js.Get("state").Get("variablesState"), Strings(g.Get("variables")));
            state = new StoryState(this);
        }

        public bool canContinue => js.Get("canContinue").AsBoolean();

        public string Continue() => Invoke(cont, js).AsString();

        public List<string> currentTags => Strings(js.Get("currentTags"));

        public List<Choice> currentChoices => js.Get("currentChoices").AsArray().Select(c => new Choice(c)).ToList();

        public bool hasError => currentErrors.Count > 0;

        public bool hasWarning => currentWarnings.Count > 0;

        public void ResetErrors()
        {
            currentErrors.Clear();
            currentWarnings.Clear();
            Call(js, "ResetErrors");
        }

        /// <summary>
        /// Stock ink's ChooseChoiceIndex is absent, so a choice is taken by passing the Choice
        /// itself.
        /// </summary>
        public void ChooseChoice(Choice choice) => Call(js, "ChooseChoice", choice.js);

        public void ChoosePathString(string path, bool resetCallstack = true) => Call(js, "ChoosePathString", path, resetCallstack);

        public void ResetCallstack() => Call(js, "ResetCallstack");

        public object EvaluateFunction(string functionName, params object[] arguments) =>
            FromJs(Call(js, "EvaluateFunction", functionName, new JsArray(engine, arguments.Select(ToInk).ToArray())));

        public void ObserveVariable(string variableName, VariableObserver observer) =>
            Call(js, "ObserveVariable", variableName, new ClrFunction(engine, variableName, (_, a) =>
            {
                observer(a[0].AsString(), FromJs(a[1]));
                return JsValue.Undefined;
            }));

        public Dictionary<string, int> visitCounts =>
            js.Get("visitCounts").AsArray().ToDictionary(p => p.Get(0).AsString(), p => (int)p.Get(1).AsNumber());

        public List<string> divertsFromMainContainer => Strings(js.Get("divertsFromMainContainer"));

        public void BindExternalFunction(string funcName, Func<object> func) => Bind(funcName, a => func());

        public void BindExternalFunction<T>(string funcName, Func<T, object> func) => Bind(funcName, a => func(Coerce<T>(a[0])));

        public void BindExternalFunction<T>(string funcName, Action<T> act) => Bind(funcName, a =>
        {
            act(Coerce<T>(a[0]));
            return null;
        });

        public void BindExternalFunction<T1, T2>(string funcName, Func<T1, T2, object> func) =>
            Bind(funcName, a => func(Coerce<T1>(a[0]), Coerce<T2>(a[1])));

        public void BindExternalFunction<T1, T2>(string funcName, Action<T1, T2> act) => Bind(funcName, a =>
        {
            act(Coerce<T1>(a[0]), Coerce<T2>(a[1]));
            return null;
        });

        public void BindExternalFunction<T1, T2, T3>(string funcName, Action<T1, T2, T3> act) => Bind(funcName, a =>
        {
            act(Coerce<T1>(a[0]), Coerce<T2>(a[1]), Coerce<T3>(a[2]));
            return null;
        });

        void Bind(string funcName, ExternalFunction func)
        {
            _externals.Add(funcName, func);
            Invoke(bind, JsValue.Undefined, funcName);
        }

        JsValue External(string funcName, JsArray args) =>
            ToInk(_externals[funcName](args.Select(FromInk).ToArray()));

        // An ink int goes to a float parameter, a float to an int one, an int to a bool (0 is false), anything to a string.
        static T Coerce<T>(object value)
        {
            if (value is T t)
                return t;
            if (typeof(T) == typeof(float) && value is int i)
                return (T)(object)(float)i;
            if (typeof(T) == typeof(int) && value is float f)
                return (T)(object)(int)Math.Round(f);
            if (typeof(T) == typeof(bool) && value is int b)
                return (T)(object)(b != 0);
            if (typeof(T) == typeof(string))
                return (T)(object)value.ToString();
            return (T)value;
        }

        // One of ink's values (an inkjs Value) as C#'s int, float, bool, string or InkList.
        internal object FromInk(JsValue value)
        {
            var v = value.Get("value");
            switch ((int)value.Get("valueType").AsNumber())
            {
                case -1: return v.AsBoolean();
                case 0: return (int)v.AsNumber();
                case 1: return (float)v.AsNumber();
                case 2: return new InkList(Strings(Invoke(listNames, JsValue.Undefined, v)));
                case 3: return v.AsString();
                default: return null;
            }
        }

        // What inkjs hands out bare (a function's result, an observed value): a whole number reads as an int.
        object FromJs(JsValue value)
        {
            if (value.IsNumber())
            {
                double d = value.AsNumber();
                // A float with a whole value, such as 2.0, comes back as the int 2 from
                // EvaluateFunction or to an observer, where ink hands back the float it holds.
                return d == Math.Floor(d) ? (object)(int)d : (float)d;
            }
            if (value.IsString())
                return value.AsString();
            if (value.IsBoolean())
                return value.AsBoolean();
            if (value.IsObject())
                return new InkList(Strings(Invoke(listNames, JsValue.Undefined, value)));
            return null;
        }

        internal JsValue ToInk(object value)
        {
            switch (value)
            {
                case null: return JsValue.Null;
                case int i: return i;
                case float f: return Invoke(mkFloat, JsValue.Undefined, f);
                case double d: return Invoke(mkFloat, JsValue.Undefined, d);
                case string s: return s;
                case bool b: return b;
                case InkList l: return Invoke(mkList, JsValue.Undefined, new JsArray(engine, l.items.Select(n => (JsValue)n).ToArray()));
                default: return JsValue.FromObject(engine, value);
            }
        }

        static List<string> Strings(JsValue array) =>
            array.IsArray() ? array.AsArray().Select(s => s.AsString()).ToList() : new List<string>();

        internal JsValue Call(JsValue target, string method, params JsValue[] args) => Invoke(target.Get(method), target, args);

        JsValue Invoke(JsValue function, JsValue thisObj, params JsValue[] args)
        {
            try
            {
                return engine.Invoke(function, thisObj, args);
            }
            catch (JavaScriptException e)
            {
                throw new StoryException(e.Message);
            }
        }
    }
}
