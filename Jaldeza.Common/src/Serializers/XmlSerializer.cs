using System.Collections.Generic;
using System.IO;
using Jaldeza.Common.Interfaces;

namespace Jaldeza.Common.Serializers
{
    public class XmlSerializer : ISerializer
    {
        public XmlSerializer()
        {

        }

        public virtual string Serialize<T>(T input, IDictionary<string, object> additionalInfo = null) where T : class
        {
            // No null guard here, unlike the JSON serializer; the XmlSerializer for the input's own
            // type (T for null) is built on every call, since the clients pass bodies as object.
            var serializer = new System.Xml.Serialization.XmlSerializer(input == null ? typeof(T) : input.GetType());
            
            using (var memoryStream = new MemoryStream())
            {
                serializer.Serialize(memoryStream, input);
                // Rewind is required, otherwise the reader starts at the end and returns an empty
                // string.
                memoryStream.Seek(0, SeekOrigin.Begin);

                // Disposing the reader also disposes the stream; the outer using then disposes it
                // again, which MemoryStream tolerates.
                using (var reader = new StreamReader(memoryStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public virtual T Deserialize<T>(string input, IDictionary<string, object> additionalInfo = null) where T : class
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

            using (var reader = new StringReader(input))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public virtual string MediaType
        {
            get
            {
                return "application/xml";
            }
        }
    }
}
