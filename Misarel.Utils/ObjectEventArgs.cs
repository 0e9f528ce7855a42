/*
 * Event arguments that carry one value of any type.
 */
namespace Misarel.Utils
{
    using System;

    public class ObjectEventArgs<T> : EventArgs
    {
        public T Obj { get; set; }
    }
}
