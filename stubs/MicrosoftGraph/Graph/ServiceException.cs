// Stand-in for the old Microsoft Graph request-builder SDK (Microsoft.Graph v1-v3, not served): its error types.
using System;

namespace Microsoft.Graph
{
    public enum GraphErrorCode
    {
        ItemNotFound,
    }

    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public Error InnerError { get; set; }

        public override string ToString() => $"Code: {Code}\r\nMessage: {Message}";
    }

    public class ServiceException : Exception
    {
        public ServiceException(Error error, Exception innerException = null) : base(error?.ToString(), innerException)
        {
            Error = error;
        }

        public Error Error { get; }

        /// <summary>True when the error or one of its inner errors has the code, compared case-insensitively.</summary>
        public bool IsMatch(string errorCode)
        {
            if (string.IsNullOrEmpty(errorCode))
                throw new ArgumentException("errorCode cannot be null or empty", nameof(errorCode));
            for (var e = Error; e != null; e = e.InnerError)
                if (string.Equals(errorCode, e.Code, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }
    }
}
