/*
 * Exception type that signals a stop requested while an operation runs, with the usual
 * constructors, one of them for runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace WelleFen
{
    [Serializable]
    public class CanceledException : Exception
    {
        public CanceledException()
        {
        }

        public CanceledException(string message) : base(message)
        {
        }

        public CanceledException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CanceledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
