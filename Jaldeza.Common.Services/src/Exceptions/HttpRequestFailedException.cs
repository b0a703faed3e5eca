/*
 * Defines an HttpException that also carries a response body string. That string survives
 * serialization: GetObjectData writes it under the key ResponseContent, and the serialization
 * constructor reads it back from the same key.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace Jaldeza.Common.Services.Exceptions
{
    [Serializable]
    public class HttpRequestFailedException : HttpException, ISerializable
    {
        /// <summary>
        /// Every public constructor sets this; it stays null only when the private parameterless
        /// constructor is used.
        /// </summary>
        private string ResponseContent { get; set; }

        private HttpRequestFailedException() { }

        public HttpRequestFailedException(string responseContent) { ResponseContent = responseContent; }

        public HttpRequestFailedException(string message, string responseContent) : base(message) { ResponseContent = responseContent; }

        public HttpRequestFailedException(int httpCode, string message, string responseContent) : base(httpCode, message)
        {
            ResponseContent = responseContent;
        }

        public HttpRequestFailedException(string message, string responseContent, Exception innerException) : base(message, innerException)
        {
            ResponseContent = responseContent;
        }

        public HttpRequestFailedException(string message, string responseContent, int hr) : base(message, hr) { ResponseContent = responseContent; }

        public HttpRequestFailedException(int httpCode, string message, string responseContent, Exception innerException) : base(httpCode, message, innerException) { ResponseContent = responseContent; }

        public HttpRequestFailedException(int httpCode, string message, string responseContent, int hr) : base(httpCode, message, hr) { ResponseContent = responseContent; }

        public HttpRequestFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Is.NotNull(info, "info");
            // The key must match the one written in GetObjectData, because GetValue throws when
            // the key is absent.
            ResponseContent = (string)info.GetValue("ResponseContent", typeof(string));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Is.NotNull(info, "info");
            // The base class records its own state first; without this call, the inherited fields
            // would be lost when the exception is rebuilt.
            base.GetObjectData(info, context);
            // A null value is stored as-is and comes back as null through the cast in the
            // constructor.
            info.AddValue("ResponseContent", ResponseContent);
        }
    }
}
