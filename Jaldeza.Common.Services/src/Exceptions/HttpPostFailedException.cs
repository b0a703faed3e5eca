/*
 * Defines an HTTP exception that keeps the body returned by a failed POST alongside the usual
 * status code, message, inner exception or error code, and carries that body through
 * serialization. Each public constructor passes its other arguments to the matching HttpException
 * constructor and then stores the body. The deserializing constructor and GetObjectData read and
 * write the body under the same "ResponseContent" key, so the two must stay in step.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace Jaldeza.Common.Services.Exceptions
{
    [Serializable]
    public class HttpPostFailedException : HttpException, ISerializable
    {
        /// <summary>
        /// Holds the response body exactly as given, including null.
        /// </summary>
        private string ResponseContent { get; set; }

        private HttpPostFailedException()
        {
        }

        public HttpPostFailedException(string responseContent)
        {
            ResponseContent = responseContent;
        }

        public HttpPostFailedException(string message, string responseContent) : base(message)
        {
            ResponseContent = responseContent;
        }

        public HttpPostFailedException(int httpCode, string message, string responseContent) : base(httpCode, message)
        {
            ResponseContent = responseContent;
        }

        public HttpPostFailedException(string message, string responseContent, Exception innerException)
            : base(message, innerException)
        {
            ResponseContent = responseContent;
        }

        public HttpPostFailedException(string message, string responseContent, int hr) : base(message, hr)
        {
            ResponseContent = responseContent;
        }

        public HttpPostFailedException(int httpCode, string message, string responseContent, Exception innerException)
            : base(httpCode, message, innerException)
        {
            ResponseContent = responseContent;
        }

        public HttpPostFailedException(int httpCode, string message, string responseContent, int hr)
            : base(httpCode, message, hr)
        {
            ResponseContent = responseContent;
        }

        public HttpPostFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Is.NotNull(info, "info");
            // The key must match the one written in GetObjectData; a missing entry makes GetValue
            // throw SerializationException.
            ResponseContent = (string) info.GetValue("ResponseContent", typeof (string));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Is.NotNull(info, "info");
            // Base data is written first so the status code and message survive alongside the
            // body.
            base.GetObjectData(info, context);
            info.AddValue("ResponseContent", ResponseContent);
        }
    }
}
