/*
 * Exercises the JSON and XML service clients end to end against one in-memory ResourceServer,
 * which ServerFixture starts on a free loopback port for the whole class. Each test works under
 * its own path prefix, so tests sharing the server never read each other's records. Failures are
 * checked by HTTP status, which is unwrapped from an AggregateException for the blocking calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Jaldeza.Common.Serializers;
using Jaldeza.Common.Services.Clients;
using Jaldeza.Common.Services.Exceptions;
using Stubs;
using Xunit;

namespace Jaldeza.Tests
{
    public class ServerFixture : IDisposable
    {
        public readonly string BaseAddress;
        private readonly ResourceServer server;

        public ServerFixture()
        {
            // Binding to port 0 lets the operating system pick a free port, and stopping the probe
            // releases that port for the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            // Through IClassFixture, xUnit creates this once before the class's first test, and
            // Dispose closes the listener after the last one.
            server = new ResourceServer(BaseAddress);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    public class Receipt
    {
        public List<string> Stored { get; set; }
    }

    /// <summary>
    /// The client's jobs against the stand-in service in stubs/ResourceServer.
    /// </summary>
    public class ServiceClientTests : IClassFixture<ServerFixture>
    {
        private readonly string baseAddress;
        private readonly JsonServiceClient client = new JsonServiceClient();

        public ServiceClientTests(ServerFixture fixture)
        {
            baseAddress = fixture.BaseAddress;
        }

        private static Record NewRecord(string name)
        {
            // Count follows the name, so "Ann" gives 3. AssertRecord can then catch a record read
            // back under the wrong key.
            return new Record { Name = name, Count = name.Length, Tags = new List<string> { "t" } };
        }

        private static void AssertRecord(string name, Record actual)
        {
            Assert.Equal(name, actual.Name);
            Assert.Equal(name.Length, actual.Count);
            Assert.Equal(new[] { "t" }, actual.Tags);
        }

        private static int StatusOf(Exception e)
        {
            return Assert.IsType<HttpRequestFailedException>(e).GetHttpCode();
        }

        [Fact]
        public void Get_ByIdByQueryAndByUri()
        {
            client.Put(baseAddress + "get/", 1, NewRecord("Ann"));
            AssertRecord("Ann", client.Get<Record>(baseAddress + "get/", 1));
            AssertRecord("Ann", client.Get<Record>(new Uri(baseAddress + "get/1")));

            // The stand-in keys by raw path and query, so the client's encoding must match.
            client.Put(new Uri(baseAddress + "search?name=Ann+Lee&page=2"), NewRecord("Ann Lee"));
            var query = new[] { new KeyValuePair<string, string>("name", "Ann Lee"), new KeyValuePair<string, string>("page", "2") };
            AssertRecord("Ann Lee", client.Get<Record>(baseAddress + "search", query));
        }

        // Stands for a UI or classic web request thread that is blocked in a call: what is posted
        // to it never runs.
        private class BlockedContext : SynchronizationContext
        {
            /// <summary>
            /// Dropping every posted callback means any await inside Get that resumes on the
            /// captured context would never finish.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void Get_BlockingOnThreadWithSynchronizationContext_Returns()
        {
            client.Put(baseAddress + "context/", 1, NewRecord("Kim"));
            Record got = null;
            var caller = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                got = client.Get<Record>(baseAddress + "context/", 1);
            }) { IsBackground = true };
            caller.Start();

            // The timed Join makes a deadlock fail the test instead of hanging the run, and the
            // background flag keeps a stuck thread from holding the process open.
            Assert.True(caller.Join(TimeSpan.FromSeconds(10)), "the blocking Get deadlocked");
            AssertRecord("Kim", got);
        }

        [Fact]
        public async Task Post_ObjectWithoutAndWithResult()
        {
            client.Post(baseAddress + "post/plain", NewRecord("Bo"));
            AssertRecord("Bo", client.Get<Record>(new Uri(baseAddress + "post/plain")));

            AssertRecord("Cy", await client.PostAsync<Record>(new Uri(baseAddress + "post/result"), NewRecord("Cy")));
        }

        [Fact]
        public void PostMultipart_WithoutAndWithResult()
        {
            var file = Path.Combine(Path.GetTempPath(), "jaldeza-upload.json");
            // The file holds a serialized record so that the uploaded part can be read back as a
            // Record from the POST path plus the file name.
            File.WriteAllText(file, new JsonSerializer().Serialize(NewRecord("Di")));
            var fields = new[] { new KeyValuePair<string, string>("title", "Greeting") };

            client.Post(new Uri(baseAddress + "uploads"), fields, new[] { file });
            AssertRecord("Di", client.Get<Record>(new Uri(baseAddress + "uploads/jaldeza-upload.json")));

            var receipt = client.Post<Receipt>(new Uri(baseAddress + "forms"), fields, new[] { file });
            // The expected order puts the title field before the file, and each key is the POST
            // path plus the field or file name.
            Assert.Equal(new[] { "/forms/title", "/forms/jaldeza-upload.json" }, receipt.Stored);
        }

        [Fact]
        public void Put_WithoutAndWithResult()
        {
            client.Put(baseAddress + "put/", 1, NewRecord("Ed"));
            AssertRecord("Ed", client.Get<Record>(baseAddress + "put/", 1));

            AssertRecord("Flo", client.Put<Record>(baseAddress + "put/", 1, NewRecord("Flo")));
            AssertRecord("Flo", client.Get<Record>(baseAddress + "put/", 1));
        }

        [Fact]
        public async Task Delete_WithoutAndWithResult()
        {
            client.Put(baseAddress + "delete/", 1, NewRecord("Gus"));
            client.Put(baseAddress + "delete/", 2, NewRecord("Hal"));

            client.Delete(baseAddress + "delete/", 1);
            AssertRecord("Hal", await client.DeleteAsync<Record>(new Uri(baseAddress + "delete/2")));

            // The blocking Get wraps the failure in an AggregateException whose inner exception
            // carries the 404. Id 1 was removed by Delete and id 2 by DeleteAsync.
            Assert.Equal(404, StatusOf(Assert.Throws<AggregateException>(() => client.Get<Record>(baseAddress + "delete/", 1)).InnerException));
            Assert.Equal(404, StatusOf(Assert.Throws<AggregateException>(() => client.Get<Record>(baseAddress + "delete/", 2)).InnerException));
        }

        [Fact]
        public async Task MissingKey_Fails()
        {
            var failed = await Assert.ThrowsAsync<HttpRequestFailedException>(() => client.GetAsync<Record>(baseAddress + "missing/", 1));
            Assert.Equal(404, failed.GetHttpCode());

            // The typed Delete reports the missing key as HttpRequestFailedException, while the
            // untyped DeleteAsync below is expected to throw HttpRequestException.
            Assert.Equal(404, StatusOf(Assert.Throws<AggregateException>(() => client.Delete<Record>(baseAddress + "missing/", 1)).InnerException));

            await Assert.ThrowsAsync<HttpRequestException>(() => client.DeleteAsync(baseAddress + "missing/", 1));
        }

        [Fact]
        public void XmlServiceClient_PutAndGet()
        {
            var xml = new XmlServiceClient();
            xml.Put(baseAddress + "xml/", 1, NewRecord("Ivy"));
            AssertRecord("Ivy", xml.Get<Record>(baseAddress + "xml/", 1));
        }

        [Fact]
        public async Task CancelledToken_EndsTheCall()
        {
            client.Put(baseAddress + "cancel/", 1, NewRecord("Jo"));
            // The token is cancelled from the start. ThrowsAnyAsync also accepts
            // TaskCanceledException, since it derives from OperationCanceledException.
            var cancelled = new CancellationToken(true);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.GetAsync<Record>(baseAddress + "cancel/", 1, cancelled));
        }
    }
}
