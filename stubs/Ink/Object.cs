// Stands in for ink's Ink.Runtime.Object, the base of ink's runtime objects: true where it is not null.
namespace Ink.Runtime
{
    public class Object
    {
        public static implicit operator bool(Object obj) => obj != null;
    }
}
