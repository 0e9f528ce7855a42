/*
 * Exception type the entity classes throw for their own errors, with an optional message and inner
 * exception.
 */
using System;

namespace Misarel.Entities
{
    public class MisarelException : Exception
    {
        public MisarelException(String msg = null, Exception inner = null)
            : base(msg, inner) { }
    }
}
