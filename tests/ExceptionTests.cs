/*
 * Checks that both HTTP exception types keep their status code, message and response text through
 * a BinaryFormatter round trip. RoundTrip writes the exception to memory and reads it back, and
 * AssertSurvives inspects the copy, including the private response text.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using Jaldeza.Common.Services.Exceptions;
using Xunit;

namespace Jaldeza.Tests
{
    public class ExceptionTests
    {
        private static T RoundTrip<T>(T exception)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, exception);
                // Serialize leaves the position at the end of the stream, so without this rewind
                // Deserialize would find no data.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        private static void AssertSurvives(HttpException copy)
        {
            // Taking HttpException lets one check serve both types, which must derive from it for
            // the calls below to compile.
            Assert.Equal(404, copy.GetHttpCode());
            Assert.Equal("Not Found", copy.Message);

            // ResponseContent is private, so it is read back through GetObjectData.
            var info = new SerializationInfo(copy.GetType(), new FormatterConverter());
            ((ISerializable)copy).GetObjectData(info, new StreamingContext());
            Assert.Equal("no record 7", info.GetString("ResponseContent"));
        }

        [Fact]
        public void Exceptions_KeepCodeMessageAndResponseTextThroughSerialization()
        {
            AssertSurvives(RoundTrip(new HttpRequestFailedException(404, "Not Found", "no record 7")));
            AssertSurvives(RoundTrip(new HttpPostFailedException(404, "Not Found", "no record 7")));
        }
    }
}
