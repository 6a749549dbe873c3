/*
 * Exception type for failures during a run, with the standard constructor set, including the
 * serialization constructor that restores state through the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Delver {
    [Serializable]
    public class DelverRunnerException : Exception {
        public DelverRunnerException() {}

        public DelverRunnerException(string message) : base(message) {}

        public DelverRunnerException(string message, Exception inner) : base(message, inner) {}

        protected DelverRunnerException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
