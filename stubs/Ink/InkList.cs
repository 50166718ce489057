// Stands in for ink's Ink.Runtime.InkList: a list value as the full names of its items ("list.item"), so that it
// passes between stories.
using System.Collections;
using System.Collections.Generic;

namespace Ink.Runtime
{
    public class InkList : IEnumerable<string>
    {
        internal readonly List<string> items;

        internal InkList(List<string> items)
        {
            this.items = items;
        }

        public IEnumerator<string> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => string.Join(", ", items);
    }
}
