// Stands in for ink's Ink.Runtime.StoryState: inkjs' story state, saved and loaded as JSON; jsonToken is that JSON.
// IncrementVisitCount and ResetVisitCount are the game's own, written on inkjs' state (Story.cs).
using Jint;
using Jint.Native;

namespace Ink.Runtime
{
    public class StoryState
    {
        readonly Story story;

        internal StoryState(Story story)
        {
            this.story = story;
        }

        // inkjs swaps its state object while it looks ahead, so it is fetched on each use
        JsValue js => story.js.Get("state");

        public string currentPathString
        {
            get
            {
                var path = js.Get("currentPathString");
                return path.IsString() ? path.AsString() : null;
            }
        }

        public object jsonToken
        {
            get => ToJson();
            set => LoadJson((string)value);
        }

        public string ToJson() => story.Call(js, "ToJson").AsString();

        public void LoadJson(string json) => story.Call(js, "LoadJson", json);

        public void ForceEnd() => story.Call(js, "ForceEnd");

        public int VisitCountAtPathString(string pathString) => (int)story.Call(js, "VisitCountAtPathString", pathString).AsNumber();

        public void IncrementVisitCount(string path) => story.Call(js, "IncrementVisitCount", path);

        public void ResetVisitCount() => story.Call(js, "ResetVisitCount");
    }
}
