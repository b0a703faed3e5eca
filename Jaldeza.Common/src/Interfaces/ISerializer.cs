/*
 * Declares a contract for turning class instances into strings and back, where each implementation
 * reports its media type.
 */
using System.Collections.Generic;

namespace Jaldeza.Common.Interfaces
{

    public interface ISerializer
    {
        string Serialize<T>(T input, IDictionary<string, object> additionalInfo = null) where T : class;

        T Deserialize<T>(string input, IDictionary<string, object> additionalInfo = null) where T : class;

        /// <summary>
        /// The content type of the text this serializer produces and reads.
        /// </summary>
        string MediaType { get; }
    }
}
