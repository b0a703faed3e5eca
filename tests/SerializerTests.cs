/*
 * Round-trips one Record through the JSON and XML serializers, checks that every field survives,
 * and checks the media type each serializer reports. The JSON test also checks that serializing
 * null is refused.
 */
using System;
using System.Collections.Generic;
using Jaldeza.Common.Interfaces;
using Jaldeza.Common.Serializers;
using Xunit;

namespace Jaldeza.Tests
{
    public class SerializerTests
    {
        private static Record RoundTrip(ISerializer serializer)
        {
            // The name holds '&', '<' and '>' so that escaping is exercised in both formats, and
            // the list checks that collections survive.
            var record = new Record { Name = "first & <last>", Count = 42, Tags = new List<string> { "a", "b" } };
            return serializer.Deserialize<Record>(serializer.Serialize(record));
        }

        private static void AssertSame(Record copy)
        {
            Assert.Equal("first & <last>", copy.Name);
            Assert.Equal(42, copy.Count);
            Assert.Equal(new[] { "a", "b" }, copy.Tags);
        }

        [Fact]
        public void JsonSerializer_RoundTripsAndRejectsNull()
        {
            var serializer = new JsonSerializer();
            AssertSame(RoundTrip(serializer));
            Assert.Equal("application/json", serializer.MediaType);
            // The explicit type argument is needed because a bare null gives no type to infer.
            Assert.Equal("input", Assert.Throws<ArgumentNullException>(() => serializer.Serialize<Record>(null)).ParamName);
        }

        [Fact]
        public void XmlSerializer_RoundTrips()
        {
            var serializer = new XmlSerializer();
            AssertSame(RoundTrip(serializer));
            Assert.Equal("application/xml", serializer.MediaType);
        }
    }
}
