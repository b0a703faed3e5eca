/*
 * Payload type shared by the serializer tests and the client tests.
 */
using System.Collections.Generic;

namespace Jaldeza.Tests
{
    public class Record
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public List<string> Tags { get; set; }
    }
}
