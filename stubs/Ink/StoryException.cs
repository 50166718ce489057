// Stands in for ink's Ink.Runtime.StoryException: an error inside the ink story (an inkjs error, with its message).
using System;

namespace Ink.Runtime
{
    public class StoryException : Exception
    {
        public StoryException(string message) : base(message)
        {
        }
    }
}
