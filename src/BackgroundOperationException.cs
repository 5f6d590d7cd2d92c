/*
 * Defines a serializable exception that carries an optional message and inner exception, passing
 * each to the base Exception.
 */
namespace Calrito.EDIC.ConfigData
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class BackgroundOperationException : Exception
    {
        public BackgroundOperationException()
        {
        }

        public BackgroundOperationException(string message) : base(message)
        {
        }

        public BackgroundOperationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets binary serialization rebuild the exception from stored data; derived types can
        /// chain to it.
        /// </summary>
        protected BackgroundOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
