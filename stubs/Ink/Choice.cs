// Stands in for ink's Ink.Runtime.Choice: one of inkjs' current choices, its text and index.
using Jint;
using Jint.Native;

namespace Ink.Runtime
{
    public class Choice : Object
    {
        public string text;
        public int index;
        internal JsValue js;

        internal Choice(JsValue choice)
        {
            js = choice;
            text = choice.Get("text").AsString();
            index = (int)choice.Get("index").AsNumber();
        }
    }
}
