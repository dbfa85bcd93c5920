using System;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// Класс для исключений по коду.
    /// Наследует <see cref="Exception"/>
    /// </summary>
    public class CodeException : Exception
    {
        public CodeException(string message) : base(message) { }
        /// <summary>
        /// The cause stays reachable through InnerException; passing null leaves no inner
        /// exception.
        /// </summary>
        public CodeException(string message, Exception innerException) : base(message, innerException) { }
    }
}
