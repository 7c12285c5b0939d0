using System;

namespace GARRETRA.WebParts.Utilities
{
    /// <summary>
    /// Exception for web parts service error enriching the inner exception with
    /// useful information for diagnosing the error.
    /// </summary>
    public class WebPartsServiceException : Exception
    {
        /// <summary>
        /// Error code enumeration.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Unknown must stay first: as value zero it is the code reported by every exception
            /// built without an explicit one.
            /// </summary>
            Unknown,
            SoftCompNotFound,
            ProfileListNotFound
        };

        /// <summary>
        /// Neither field is changed after construction.
        /// </summary>
        private ErrorCode _errCode;
        private Guid _corrId;

        /// <summary>
        /// Classified error code.
        /// </summary>
        public ErrorCode errorCode
        {
            get { return _errCode; }
        }

        /// <summary>
        /// Correlation ID
        /// </summary>
        public Guid CorrelationId
        {
            get { return _corrId; }
        }

        /// <summary>
        /// Contructor for the wrapper.
        /// </summary>
        /// <param name="msg">error message</param>
        /// <param name="correlationID">correlation id</param>
        public WebPartsServiceException(string msg, Guid correlationID)
            : base(msg)
        {
            _corrId = correlationID;
        }

        /// <summary>
        /// Contructor for the wrapper.
        /// </summary>
        /// <param name="inner">original exception</param>
        /// <param name="correlationID">correlation id</param>
        public WebPartsServiceException(string msg, System.Exception inner, Guid correlationID)
            : base(msg, inner)
        {
            _corrId = correlationID;
        }

        /// <summary>
        /// Contructor for the wrapper.
        /// </summary>
        /// <param name="inner">original exception</param>
        /// <param name="correlationID">correlation id</param>
        public WebPartsServiceException(string msg, System.EntryPointNotFoundException inner, Guid correlationID, ErrorCode errCode)
            : this(msg, (System.Exception)inner, correlationID)
        {
            // Only this constructor sets a code; the other two leave it at Unknown. The
            // correlation ID and inner exception are stored by the chained constructor.
            _errCode = errCode;
        }
    }
}
