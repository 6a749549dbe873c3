/*
 * Defines the exception that carries a loading failure together with its cause. It has the
 * standard constructors, including the serialization one that [Serializable] types use.
 */
using System;

namespace DelverLoader
{
    [Serializable]
    public class DelverLoaderException : Exception
    {
        public DelverLoaderException() { }
        public DelverLoaderException(string message) : base(message) { }
        public DelverLoaderException(string message, Exception inner) : base(message, inner) { }
        protected DelverLoaderException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

}
