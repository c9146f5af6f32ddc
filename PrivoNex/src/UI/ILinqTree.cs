/*
 * A tree node that can list its children and return its parent.
 */
using System.Collections.Generic;

namespace PrivoNex.UI
{
    public interface ILinqTree<T>
    {
        IEnumerable<T> Children();
        T Parent { get; }
    }
}
