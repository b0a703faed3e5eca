/*
 * Checks that the JSON client's guards reject a white-space address, a null id, and a multipart
 * post with neither fields nor files. Each check asserts the exception type, the parameter name
 * where one is given, and the message from Strings.
 */
using System;
using Jaldeza.Common;
using Jaldeza.Common.Services.Clients;
using Xunit;

namespace Jaldeza.Tests
{
    /// <summary>
    /// The client's guards fail before any request is sent, so no server is needed here.
    /// </summary>
    public class GuardTests
    {
        private readonly JsonServiceClient client = new JsonServiceClient();

        [Fact]
        public void WhiteSpaceResourceString_IsRejected()
        {
            var ex = Assert.Throws<ArgumentException>(() => client.Get<Record>("  ", 1));
            // StartsWith is used because ArgumentException appends the parameter name to the
            // message.
            Assert.StartsWith(Strings.EmptyOrWhiteSpaceOnlyStringNotAllowed, ex.Message);
            Assert.Equal("resourceUriString", ex.ParamName);
        }

        [Fact]
        public void NullResourceId_IsRejected()
        {
            var ex = Assert.Throws<ArgumentNullException>(() => client.Get<Record>("http://127.0.0.1/records/", (object)null));
            Assert.Equal("resourceId", ex.ParamName);
        }

        [Fact]
        public void MultipartPostWithoutFieldsOrFiles_IsRejected()
        {
            var ex = Assert.Throws<ArgumentException>(() => client.Post(new Uri("http://127.0.0.1/uploads"), null, null));
            // Equal rather than StartsWith requires the message to be exactly this text, so this
            // guard is expected to name no parameter.
            Assert.Equal(Strings.AllParametersAreNull, ex.Message);
        }
    }
}
