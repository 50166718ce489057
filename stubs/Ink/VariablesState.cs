// Stands in for ink's Ink.Runtime.VariablesState: the story's global variables by name, and their names.
using System.Collections;
using System.Collections.Generic;
using Jint;
using Jint.Native;

namespace Ink.Runtime
{
    public class VariablesState : IEnumerable<string>
    {
        readonly Story story;
        readonly JsValue js;
        readonly List<string> names;

        internal VariablesState(Story story, JsValue js, List<string> names)
        {
            this.story = story;
            this.js = js;
            this.names = names;
        }

        public object this[string variableName]
        {
            get
            {
                var value = story.Call(js, "GetVariableWithName", variableName);
                return value.IsObject() ? story.FromInk(value) : null;
            }
            set => story.Call(js, "$", variableName, story.ToInk(value));
        }

        public IEnumerator<string> GetEnumerator() => names.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
