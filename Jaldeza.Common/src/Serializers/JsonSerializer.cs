/*
 * Implements the serializer contract with JavaScriptSerializer. Null input is rejected, and the
 * extra-information dictionary is ignored.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Jaldeza.Common.Interfaces;

namespace Jaldeza.Common.Serializers
{
    public class JsonSerializer : ISerializer
    {
        /// <summary>
        /// Both methods share this one instance per object. It is protected, so derived classes can
        /// reach it.
        /// </summary>
        protected JavaScriptSerializer Serializer = new JavaScriptSerializer();

        public JsonSerializer()
        {
           
        }

        public virtual string Serialize<T>(T input, IDictionary<string, object> additionalInfo = null) where T : class
        {
            // A null input throws ArgumentNullException naming "input".
            Is.NotNull(input, "input");

            return Serializer.Serialize(input);
        }

        public virtual T Deserialize<T>(string input, IDictionary<string, object> additionalInfo = null) where T : class
        {
            Is.NotNull(input, "input");

            // The non-generic Deserialize overload returns object, which is why the result is cast
            // to T.
            return (T) Serializer.Deserialize(input, typeof (T));
        }

        public virtual string MediaType
        {
            get
            {
                return "application/json";
            }
        }
    }
}
