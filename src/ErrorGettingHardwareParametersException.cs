/*
 * Declares an exception that follows the usual Exception constructor pattern: no arguments, a
 * message, or a message with an inner exception.
 */
using System;

namespace Calrito.EDIC.ConfigData
{
    [Serializable]
    public class ErrorGettingHardwareParametersException:Exception
    {
        public ErrorGettingHardwareParametersException()
        {
        }
        public ErrorGettingHardwareParametersException(string message)
            : base(message)
        {
        }
        public ErrorGettingHardwareParametersException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// The runtime calls this constructor when deserializing an instance, and it works together
        /// with the Serializable attribute above.
        /// </summary>
        protected ErrorGettingHardwareParametersException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

    }
}
