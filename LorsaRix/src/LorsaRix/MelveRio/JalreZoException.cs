/*
 * Exception type with a message and an optional wrapped cause, which can also be rebuilt from
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// Класс для своих исключений.
    /// Наследует <see cref="Exception"/>
    /// </summary>
    [Serializable]
    public class JalreZoException : Exception
    {
        public JalreZoException(string message) : base(message) { }
        public JalreZoException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Lets serialization restore the exception from stored data, which the Serializable
        /// attribute relies on.
        /// </summary>
        protected JalreZoException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
