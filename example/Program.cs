/*
 * Runs a console walk-through of the JSON and XML service clients against the base address given
 * as the only argument. One JSON client stores, reads, queries, posts, uploads and deletes records
 * in a fixed order, and each result is printed through Record.ToString. An XML client then repeats
 * a store and read under its own path. The final read of id 404 shows a failed request caught as
 * HttpRequestFailedException with its status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jaldeza.Common.Services.Clients;
using Jaldeza.Common.Services.Exceptions;

namespace Example
{
    public class Record
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            // For Id 1 and Name "Ann" this gives "#1 Ann", which is the text each printed record
            // shows.
            return "#" + Id + " " + Name;
        }
    }

    /// <summary>
    /// Target type for the JSON body that answers the multipart upload, which lists the keys under
    /// which the parts were kept.
    /// </summary>
    public class Receipt
    {
        public List<string> Stored { get; set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: mono Example.exe http://127.0.0.1:8080/");
                return;
            }

            var baseAddress = args[0].TrimEnd('/') + "/";
            var records = baseAddress + "records/";
            var json = new JsonServiceClient();

            json.Put(records, 1, new Record { Id = 1, Name = "Ann" });
            Console.WriteLine("PUT records/1");
            Console.WriteLine("GET records/1: " + json.Get<Record>(records, 1));

            var created = json.Post<Record>(baseAddress + "records?name=Ann+Lee", new Record { Id = 2, Name = "Ann Lee" });
            Console.WriteLine("POST records?name=Ann+Lee: " + created);
            // The POST above carries its query already encoded, with '+' for the space, while this
            // pair is passed unencoded. Against a server that keys by raw path and query, the GET
            // finds the record only if the client writes the pair as "name=Ann+Lee".
            var query = new[] { new KeyValuePair<string, string>("name", "Ann Lee") };
            Console.WriteLine("GET records?name=Ann Lee: " + json.Get<Record>(baseAddress + "records", query));

            var file = Path.Combine(Path.GetTempPath(), "hello.txt");
            File.WriteAllText(file, "Hello, service");
            var receipt = json.Post<Receipt>(new Uri(baseAddress + "uploads"),
                new[] { new KeyValuePair<string, string>("title", "Greeting") }, new[] { file });
            Console.WriteLine("POST uploads (multipart): stored " + string.Join(", ", receipt.Stored));

            Console.WriteLine("DELETE records/1: " + json.Delete<Record>(records, 1));

            var xml = new XmlServiceClient();
            xml.Put(baseAddress + "xml/records/", 3, new Record { Id = 3, Name = "Bo" });
            Console.WriteLine("XML PUT and GET xml/records/3: " + xml.Get<Record>(baseAddress + "xml/records/", 3));

            try
            {
                // GetAwaiter().GetResult() rethrows the task's own exception instead of an
                // AggregateException, so the catch below can match HttpRequestFailedException
                // directly.
                json.GetAsync<Record>(records, 404).GetAwaiter().GetResult();
            }
            catch (HttpRequestFailedException e)
            {
                Console.WriteLine("GET records/404 failed: HTTP " + e.GetHttpCode() + " " + e.Message);
            }
        }
    }
}
