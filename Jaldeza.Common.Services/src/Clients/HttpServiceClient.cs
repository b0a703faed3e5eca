/*
 * Sends GET, POST, PUT and DELETE requests to an HTTP service, turning objects into request bodies
 * and response bodies back into objects through an injected ISerializer. Each public overload
 * forms a Uri in one of three ways: it takes one as given, it concatenates a string base with an
 * id or a set of query pairs through BuildURI, or it parses a string with UriBuilder. It then
 * passes the Uri to one private Do...Async worker per verb and result shape. Synchronous overloads
 * block on those same workers, so the two styles differ only in how exceptions reach the caller.
 * Each worker creates and disposes its own HttpClient, so the serializer set in the constructor is
 * the only state that requests share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Jaldeza.Common;
using Jaldeza.Common.Interfaces;
using Jaldeza.Common.Services.Exceptions;

namespace Jaldeza.Common.Services.Clients
{
    /// <summary>
    /// Holds no per-request state. The serializer is its only field, and every request opens and
    /// closes its own HttpClient, so separate calls do not depend on one another.
    /// </summary>
    public class HttpServiceClient
    {
        // ------
        // FIELDS
        // ------

        // ************
        // Serializer
        // ************
        protected ISerializer Serializer;

        // ------------
        // CONSTRUCTORS
        // ------------

        // ************
        // Serializer
        // ************
        public HttpServiceClient(ISerializer serializer)
        {
            Is.NotNull(serializer, "serializer");
            // The serializer is used by every worker. Serialize and MediaType shape each request
            // body and its Content-Type, and Deserialize<T> turns successful response bodies into
            // the result.
            this.Serializer = serializer;
        }

        // -------
        // METHODS
        // -------

        // **********************
        // Get resource
        // **********************
        public T Get<T>(string resourceUriString, object resourceId) where T : class
        {
            Is.NotNull(resourceId, "resourceId");
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");

            // This blocks on the async worker through .Result. A failure from the worker, such as
            // HttpRequestFailedException, therefore reaches the caller wrapped in an
            // AggregateException rather than thrown directly.
            return this.DoGetAsync<T>(this.BuildURI(resourceUriString, resourceId), CancellationToken.None).Result;
        }

        /// <summary>
        /// The token goes down to HttpClient.GetAsync. If it is cancelled, the task ends cancelled,
        /// and .Result throws an AggregateException that holds a TaskCanceledException.
        /// </summary>
        public T Get<T>(string resourceUriString, object resourceId, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceId, "resourceId");
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");

            return this.DoGetAsync<T>(this.BuildURI(resourceUriString, resourceId), cancellationToken).Result;
        }

        /// <summary>
        /// Unlike the blocking overloads, awaiting the worker rethrows its exception unwrapped, so
        /// callers can catch HttpRequestFailedException directly.
        /// </summary>
        public async Task<T> GetAsync<T>(string resourceUriString, object resourceId) where T : class
        {
            Is.NotNull(resourceId, "resourceId");
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");

            return await this.DoGetAsync<T>(this.BuildURI(resourceUriString, resourceId), CancellationToken.None);
        }

        public async Task<T> GetAsync<T>(string resourceUriString, object resourceId, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceId, "resourceId");
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");

            // This is the same id concatenation as the synchronous form, so the base string must
            // already end with whatever separator the service expects before the id.
            return await this.DoGetAsync<T>(this.BuildURI(resourceUriString, resourceId), cancellationToken);
        }

        // **********************
        // Get resource with query string parameters
        // **********************
        public T Get<T>(string resourceUriString, IEnumerable<KeyValuePair<string, string>> query) where T : class
        {
            Is.NotNull(query, "query");
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");

            return this.DoGetAsync<T>(this.BuildURI(resourceUriString, query), CancellationToken.None).Result;
        }

        public T Get<T>(string resourceUriString, IEnumerable<KeyValuePair<string, string>> query, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(query, "query");
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");

            // Blocks with .Result on the query-string GET, so errors arrive inside an
            // AggregateException.
            return this.DoGetAsync<T>(this.BuildURI(resourceUriString, query), cancellationToken).Result;
        }

        public async Task<T> GetAsync<T>(string resourceUriString, IEnumerable<KeyValuePair<string, string>> query) where T : class
        {
            Is.NotNull(query, "query");
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");

            return await this.DoGetAsync<T>(this.BuildURI(resourceUriString, query), CancellationToken.None);
        }

        public async Task<T> GetAsync<T>(string resourceUriString, IEnumerable<KeyValuePair<string, string>> query, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(query, "query");
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");

            // An empty pair list is allowed. It produces a Uri with no query at all, which also
            // removes any query written into the base string.
            return await this.DoGetAsync<T>(this.BuildURI(resourceUriString, query), cancellationToken);
        }

        // **********************
        // Get 
        // **********************
        public T Get<T>(Uri resourceUri) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            // A Uri passed in is used exactly as given, with no id appended and no query rebuilt,
            // so any encoding it needs must already be done.
            return this.DoGetAsync<T>(resourceUri, CancellationToken.None).Result;
        }

        public T Get<T>(Uri resourceUri, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            return this.DoGetAsync<T>(resourceUri, cancellationToken).Result;
        }

        public async Task<T> GetAsync<T>(Uri resourceUri) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            return await this.DoGetAsync<T>(resourceUri, CancellationToken.None);
        }

        public async Task<T> GetAsync<T>(Uri resourceUri, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            // The token-aware async form of the Uri GET. Awaiting it yields the deserialized T or
            // rethrows the worker's exception.
            return await this.DoGetAsync<T>(resourceUri, cancellationToken);
        }

        // ***************************
        // Async. Post method
        // ***************************        
        public async Task PostAsync(string resourceUriString, object objectToPost)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(objectToPost, "objectToPost");

            // UriBuilder parses the string as a whole. No id or query is added, and a string
            // without a scheme such as "host/api/items" is treated as http.
            var builder = new UriBuilder(resourceUriString);
            // This calls the void POST worker, which checks the status with
            // EnsureSuccessStatusCode. A non-success status therefore raises HttpRequestException
            // without the response body, not HttpRequestFailedException.
            await DoPostAsync(builder.Uri, objectToPost, CancellationToken.None);
        }

        public async Task PostAsync(string resourceUriString, object objectToPost, CancellationToken cancellationToken)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(objectToPost, "objectToPost");

            var builder = new UriBuilder(resourceUriString);
            await DoPostAsync(builder.Uri, objectToPost, cancellationToken);
        }

        public async Task PostAsync(Uri resourceUri, object objectToPost)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            // The Uri form skips UriBuilder and posts to the address unchanged.
            await DoPostAsync(resourceUri, objectToPost, CancellationToken.None);
        }

        public async Task PostAsync(Uri resourceUri, object objectToPost, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            await DoPostAsync(resourceUri, objectToPost, cancellationToken);
        }

        // ***************************
        // Async. Post method with result
        // ***************************        
        public async Task<T> PostAsync<T>(string resourceUriString, object objectToPost) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(objectToPost, "objectToPost");

            var builder = new UriBuilder(resourceUriString);
            // The typed form reads the response body on every status. A success is deserialized
            // into T, and a failure raises HttpRequestFailedException carrying the status code,
            // reason phrase and body.
            return await DoPostAsync<T>(builder.Uri, objectToPost, CancellationToken.None);
        }

        public async Task<T> PostAsync<T>(string resourceUriString, object objectToPost, CancellationToken cancellationToken) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(objectToPost, "objectToPost");

            var builder = new UriBuilder(resourceUriString);
            return await DoPostAsync<T>(builder.Uri, objectToPost, cancellationToken);
        }

        public async Task<T> PostAsync<T>(Uri resourceUri, object objectToPost) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            return await DoPostAsync<T>(resourceUri, objectToPost, CancellationToken.None);
        }

        public async Task<T> PostAsync<T>(Uri resourceUri, object objectToPost, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            // The token is passed through to HttpClient.PostAsync, so cancelling it abandons the
            // request and faults the awaited task as cancelled.
            return await DoPostAsync<T>(resourceUri, objectToPost, cancellationToken);
        }

        // *********************
        // Post (Multipart FORM)
        // *********************
        public void Post(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            // The multipart form in blocking style. The worker skips whichever of formData or
            // files is null, and .Wait() wraps any failure in an AggregateException.
            DoPostAsync(resourceUri, formData, files, CancellationToken.None).Wait();
        }

        public void Post(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            DoPostAsync(resourceUri, formData, files, cancellationToken).Wait();
        }
        // **********************
        // Async. Post (Multipart FORM)
        // **********************
        public async Task PostAsync(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            // Each path in files is read from local disk inside the worker, so a missing file
            // fails the call before anything is sent.
            await DoPostAsync(resourceUri, formData, files, CancellationToken.None);
        }

        public async Task PostAsync(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            await DoPostAsync(resourceUri, formData, files, cancellationToken);
        }

        // **********************
        // Async. Post (Multipart FORM) with result
        // **********************
        public async Task<T> PostAsync<T>(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            // This uses the typed multipart worker, so the reply body is deserialized into T and
            // error bodies travel in HttpRequestFailedException.
            return await DoPostAsync<T>(resourceUri, formData, files, CancellationToken.None);
        }

        public async Task<T> PostAsync<T>(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            return await DoPostAsync<T>(resourceUri, formData, files, cancellationToken);
        }

        // **********************
        // Post (Multipart FORM) with result
        // **********************
        public T Post<T>(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            // A blocking version of the typed multipart post, which returns T through .Result.
            return this.DoPostAsync<T>(resourceUri, formData, files, CancellationToken.None).Result;
        }

        public T Post<T>(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            return this.DoPostAsync<T>(resourceUri, formData, files, cancellationToken).Result;
        }

        // ***************************
        // Post method with result
        // ***************************
        public T Post<T>(string resourceUriString, object objectToPost) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(objectToPost, "objectToPost");

            var builder = new UriBuilder(resourceUriString);
            // The string is parsed with UriBuilder as in the async overloads, then .Result blocks
            // until the typed POST worker has deserialized the reply.
            return this.DoPostAsync<T>(builder.Uri, objectToPost, CancellationToken.None).Result;
        }

        public T Post<T>(string resourceUriString, object objectToPost, CancellationToken cancellationToken) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(objectToPost, "objectToPost");

            var builder = new UriBuilder(resourceUriString);
            return this.DoPostAsync<T>(builder.Uri, objectToPost, cancellationToken).Result;
        }

        public T Post<T>(Uri resourceUri, object objectToPost) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            return this.DoPostAsync<T>(resourceUri, objectToPost, CancellationToken.None).Result;
        }

        public T Post<T>(Uri resourceUri, object objectToPost, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            return this.DoPostAsync<T>(resourceUri, objectToPost, cancellationToken).Result;
        }

        // ***************************
        // Post method
        // ***************************        
        public void Post(string resourceUriString, object objectToPost)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(objectToPost, "objectToPost");

            var builder = new UriBuilder(resourceUriString);
            // No response body is kept. Success is judged only by EnsureSuccessStatusCode, and
            // .Wait() wraps its HttpRequestException in an AggregateException.
            DoPostAsync(builder.Uri, objectToPost, CancellationToken.None).Wait();
        }

        public void Post(string resourceUriString, object objectToPost, CancellationToken cancellationToken)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(objectToPost, "objectToPost");

            var builder = new UriBuilder(resourceUriString);
            DoPostAsync(builder.Uri, objectToPost, cancellationToken).Wait();
        }

        public void Post(Uri resourceUri, object objectToPost)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            DoPostAsync(resourceUri, objectToPost, CancellationToken.None).Wait();
        }

        public void Post(Uri resourceUri, object objectToPost, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            // This is the same void POST as the string overloads, but the caller supplies the Uri
            // and may cancel through the token.
            DoPostAsync(resourceUri, objectToPost, cancellationToken).Wait();
        }

        // **********************
        // PUT
        // **********************

        // ******************************
        // Async. Put method
        // ******************************
        public async Task PutAsync(string resourceUriString, object resourceId, object objectToPut)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");
            Is.NotNull(objectToPut, "objectToPut");

            await DoPutAsync(this.BuildURI(resourceUriString, resourceId), objectToPut, CancellationToken.None);
        }

        public async Task PutAsync(string resourceUriString, object resourceId, object objectToPut, CancellationToken cancellationToken)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");
            Is.NotNull(objectToPut, "objectToPut");

            await DoPutAsync(this.BuildURI(resourceUriString, resourceId), objectToPut, cancellationToken);
        }

        public async Task PutAsync(Uri resourceUri, object objectToPut)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            // A void PUT that reports failure through EnsureSuccessStatusCode rather than through
            // HttpRequestFailedException.
            await DoPutAsync(resourceUri, objectToPut, CancellationToken.None);
        }

        public async Task PutAsync(Uri resourceUri, object objectToPut, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            await DoPutAsync(resourceUri, objectToPut, cancellationToken);
        }

        // ******************************
        // Async. Put method with result
        // ******************************
        public async Task<T> PutAsync<T>(string resourceUriString, object resourceId, object objectToPut) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");
            Is.NotNull(objectToPut, "objectToPut");

            // The typed PUT deserializes the service's reply into T. That works only if the
            // service answers a successful PUT with a body the serializer can read.
            return await DoPutAsync<T>(this.BuildURI(resourceUriString, resourceId), objectToPut, CancellationToken.None);
        }

        public async Task<T> PutAsync<T>(string resourceUriString, object resourceId, object objectToPut, CancellationToken cancellationToken) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");
            Is.NotNull(objectToPut, "objectToPut");

            return await DoPutAsync<T>(this.BuildURI(resourceUriString, resourceId), objectToPut, cancellationToken);
        }

        public async Task<T> PutAsync<T>(Uri resourceUri, object objectToPut) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            return await DoPutAsync<T>(resourceUri, objectToPut, CancellationToken.None);
        }

        public async Task<T> PutAsync<T>(Uri resourceUri, object objectToPut, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            return await DoPutAsync<T>(resourceUri, objectToPut, cancellationToken);
        }

        // ********************
        // Put method with result
        // ********************
        public T Put<T>(string resourceUriString, object resourceId, object objectToPut) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");
            Is.NotNull(objectToPut, "objectToPut");

            // This blocks on the typed PUT through .Result, so both HTTP errors and serializer
            // errors come back wrapped in AggregateException.
            return DoPutAsync<T>(this.BuildURI(resourceUriString, resourceId), objectToPut, CancellationToken.None).Result;
        }

        public T Put<T>(string resourceUriString, object resourceId, object objectToPut, CancellationToken cancellationToken) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");
            Is.NotNull(objectToPut, "objectToPut");

            return DoPutAsync<T>(this.BuildURI(resourceUriString, resourceId), objectToPut, cancellationToken).Result;
        }

        public T Put<T>(Uri resourceUri, object objectToPut) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            return DoPutAsync<T>(resourceUri, objectToPut, CancellationToken.None).Result;
        }

        public T Put<T>(Uri resourceUri, object objectToPut, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            return DoPutAsync<T>(resourceUri, objectToPut, cancellationToken).Result;
        }

        // ********************
        // Put
        // ********************
        public void Put(string resourceUriString, object resourceId, object objectToPut)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");
            Is.NotNull(objectToPut, "objectToPut");

            // A blocking void PUT. Only the status code is checked, and the reply body is
            // discarded.
            DoPutAsync(this.BuildURI(resourceUriString, resourceId), objectToPut, CancellationToken.None).Wait();
        }

        public void Put(string resourceUriString, object resourceId, object objectToPut, CancellationToken cancellationToken)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");
            Is.NotNull(objectToPut, "objectToPut");

            DoPutAsync(this.BuildURI(resourceUriString, resourceId), objectToPut, cancellationToken).Wait();
        }

        public void Put(Uri resourceUri, object objectToPut)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            DoPutAsync(resourceUri, objectToPut, CancellationToken.None).Wait();
        }

        public void Put(Uri resourceUri, object objectToPut, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            // The token-aware blocking PUT to a Uri that is already built. Cancellation surfaces
            // as an AggregateException from .Wait().
            DoPutAsync(resourceUri, objectToPut, cancellationToken).Wait();
        }

        // **********************
        // DELETE
        // **********************

        // ************************
        // Delete
        // ************************
        public void Delete(Uri resourceUri)
        {
            Is.NotNull(resourceUri, "resourceUri");

            // DELETE sends no body. The void worker reads only the status, so the service may
            // answer with any body or with none.
            DoDeleteAsync(resourceUri, CancellationToken.None).Wait();
        }

        public void Delete(Uri resourceUri, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");

            DoDeleteAsync(resourceUri, cancellationToken).Wait();
        }

        // **********************
        // Async. Delete
        // **********************
        public async Task DeleteAsync(Uri resourceUri)
        {
            Is.NotNull(resourceUri, "resourceUri");

            // This awaits the void DELETE worker, so a non-success status arrives as an unwrapped
            // HttpRequestException.
            await DoDeleteAsync(resourceUri, CancellationToken.None);
        }

        public async Task DeleteAsync(Uri resourceUri, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");

            await DoDeleteAsync(resourceUri, cancellationToken);
        }

        // **********************
        // Delete
        // **********************
        public void Delete(string resourceUriString, object resourceId)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            // The id overloads build the target the same way as GET and PUT: the id's ToString()
            // is appended directly to the base string.
            DoDeleteAsync(this.BuildURI(resourceUriString, resourceId), CancellationToken.None).Wait();
        }

        public void Delete(string resourceUriString, object resourceId, CancellationToken cancellationToken)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            DoDeleteAsync(this.BuildURI(resourceUriString, resourceId), cancellationToken).Wait();
        }

        // **********************
        // Async. Delete
        // **********************
        public async Task DeleteAsync(string resourceUriString, object resourceId)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            // This is the async form of the id-based DELETE, which rethrows the worker's exception
            // unwrapped.
            await DoDeleteAsync(this.BuildURI(resourceUriString, resourceId), CancellationToken.None);
        }

        public async Task DeleteAsync(string resourceUriString, object resourceId, CancellationToken cancellationToken)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            await DoDeleteAsync(this.BuildURI(resourceUriString, resourceId), cancellationToken);
        }

        // ******************************
        // Async. Delete with result
        // ******************************
        public async Task<T> DeleteAsync<T>(Uri resourceUri) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            // The typed DELETE expects a response body. It is deserialized into T on success, and
            // otherwise carried by HttpRequestFailedException.
            return await DoDeleteAsync<T>(resourceUri, CancellationToken.None);
        }

        public async Task<T> DeleteAsync<T>(Uri resourceUri, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            return await DoDeleteAsync<T>(resourceUri, cancellationToken);
        }

        public async Task<T> DeleteAsync<T>(string resourceUriString, object resourceId) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            return await DoDeleteAsync<T>(this.BuildURI(resourceUriString, resourceId), CancellationToken.None);
        }

        public async Task<T> DeleteAsync<T>(string resourceUriString, object resourceId, CancellationToken cancellationToken) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            // The string base and id are concatenated before the typed DELETE worker runs, and the
            // token is passed through to HttpClient.DeleteAsync.
            return await DoDeleteAsync<T>(this.BuildURI(resourceUriString, resourceId), cancellationToken);
        }

        // **********************
        // Delete
        // **********************
        public T Delete<T>(Uri resourceUri) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            // This blocks through .Result on the typed DELETE, so every failure it raises is
            // wrapped in AggregateException.
            return DoDeleteAsync<T>(resourceUri, CancellationToken.None).Result;
        }

        public T Delete<T>(Uri resourceUri, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            return DoDeleteAsync<T>(resourceUri, cancellationToken).Result;
        }

        public T Delete<T>(string resourceUriString, object resourceId) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            return DoDeleteAsync<T>(this.BuildURI(resourceUriString, resourceId), CancellationToken.None).Result;
        }

        public T Delete<T>(string resourceUriString, object resourceId, CancellationToken cancellationToken) where T : class
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            // The final blocking typed DELETE combines id concatenation with caller-driven
            // cancellation.
            return DoDeleteAsync<T>(this.BuildURI(resourceUriString, resourceId), cancellationToken).Result;
        }

        // -----------------
        // HELPER METHODS
        // -----------------

        // Build Uri
        private Uri BuildURI(string resourceUriString, object resourceId)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(resourceId, "resourceId");

            // No separator or escaping is added here. The result is the base string followed
            // directly by resourceId.ToString(); a Guid id, for example, is appended in its
            // hyphenated text form.
            var uriBuilder = new UriBuilder(resourceUriString + resourceId.ToString());
            return uriBuilder.Uri;
        }

        private Uri BuildURI(string resourceUriString, IEnumerable<KeyValuePair<string, string>> query)
        {
            Is.NotNullOrWhiteSpace(resourceUriString, "resourceUriString");
            Is.NotNull(query, "query");

            string queryString = string.Empty;

            // When query has no pairs, queryString stays empty, and setting Query to empty leaves
            // the resulting Uri without a query.
            if (query.Any())
            {
                // Only the values are URL-encoded, and keys are inserted as they are. The pairs
                // ("q","a b") and ("page","2") become "q=a+b&page=2". Duplicate keys are kept in
                // the order given.
                queryString = string.Join("&",
                    query.Select(q => string.Format("{0}={1}", q.Key, HttpUtility.UrlEncode(q.Value)))
                );
            }

            // Setting Query on the builder replaces any query parsed from resourceUriString
            // instead of merging with it.
            var uriBuilder = new UriBuilder(resourceUriString) { Query = queryString };
            return uriBuilder.Uri;
        }

        /// <summary>
        /// This worker serves every GET overload. The blocking and async callers differ only in how
        /// they wait on the Task it returns.
        /// </summary>
        private async Task<T> DoGetAsync<T>(Uri resourceUri, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            // The client exists only for this request and is disposed when the method returns,
            // together with the response and its content.
            using (var client = new HttpClient())
            {
                // ConfigureAwait(false) stops the continuations from returning to the caller's
                // synchronization context, so the overloads that block on .Result or .Wait() do
                // not need that context to be free before this method can finish.
                using (var response = await client.GetAsync(resourceUri, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status is checked, so the text of a failed
                    // response is available to put into the exception.
                    var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        // Only 2xx statuses reach this point. The raw body text goes to the
                        // serializer, which decides what T it produces.
                        return Serializer.Deserialize<T>(responseContent);
                    }
                    else
                    {
                        // The numeric status, such as 404, is passed with the reason phrase and
                        // the raw body. That lets callers inspect what the service returned
                        // instead of a bare status.
                        throw new HttpRequestFailedException((int)response.StatusCode, response.ReasonPhrase, responseContent);
                    }
                }
            }
        }

        /// <summary>
        /// The void POST worker sends a serialized body and checks only the status of the reply.
        /// </summary>
        private async Task DoPostAsync(Uri resourceUri, object objectToPost, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            using (var client = new HttpClient())
            {
                // The body is the serializer's text encoded as UTF-8, and Serializer.MediaType
                // becomes the Content-Type with a utf-8 charset. Serialization happens here, so a
                // serializer failure stops the call before any request is sent.
                using (var content = new StringContent(Serializer.Serialize(objectToPost), System.Text.Encoding.UTF8, Serializer.MediaType))
                {
                    using (var response = await client.PostAsync(resourceUri, content, cancellationToken).ConfigureAwait(false))
                    {
                        // Any non-2xx status throws HttpRequestException. The response body is
                        // never read, so it is not part of the error.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }

        /// <summary>
        /// The typed POST worker sends a body built the same way as in the void worker, then
        /// follows the read-then-check pattern of DoGetAsync.
        /// </summary>
        private async Task<T> DoPostAsync<T>(Uri resourceUri, object objectToPost, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPost, "objectToPost");

            using (var client = new HttpClient())
            {
                using (var content = new StringContent(Serializer.Serialize(objectToPost), System.Text.Encoding.UTF8, Serializer.MediaType))
                {
                    using (var response = await client.PostAsync(resourceUri, content, cancellationToken).ConfigureAwait(false))
                    {
                        // The body is read on every status so that it can become either the result
                        // or part of the exception.
                        var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (response.IsSuccessStatusCode)
                        {
                            return Serializer.Deserialize<T>(responseContent);
                        }
                        else
                        {
                            // This reports failure the same way as DoGetAsync: status code, reason
                            // phrase and raw response body.
                            throw new HttpRequestFailedException((int)response.StatusCode, response.ReasonPhrase, responseContent);
                        }
                    }
                }
            }
        }

        // *********************
        // Post (Multipart FORM)
        // *********************
        private async Task DoPostAsync(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files, CancellationToken cancellationToken)
        {
            // The multipart worker sends text fields and local files in one multipart/form-data
            // request and checks only the status.
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            using (var client = new HttpClient())
            {
                // Disposing the multipart content also disposes every part added to it, so the
                // text and byte parts below need no using blocks of their own.
                using (var formContent = new MultipartFormDataContent())
                {

                    // formData may be null when only files are sent. In that case no text parts
                    // are added.
                    if (formData != null)
                    {
                        foreach (var entry in formData)
                        {
                            // Each pair becomes its own text part named by the key. Duplicate keys
                            // produce separate parts, in the order the sequence yields them.
                            formContent.Add(new StringContent(entry.Value), entry.Key);
                        }
                    }

                    // files may be null when only fields are sent. An empty sequence adds no file
                    // parts either.
                    if (files != null)
                    {
                        foreach (var fileName in files)
                        {
                            // Each file is read fully into memory before sending. A path that does
                            // not exist throws from File.ReadAllBytes before any request goes out.
                            var fileContent = new ByteArrayContent(System.IO.File.ReadAllBytes(fileName));
                            // Only the file name travels; the directory is stripped, so
                            // "C:\\tmp\\a.txt" is sent as "a.txt". The part is a form-data file
                            // field named "files", after the parameter.
                            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"files\"", FileName = System.IO.Path.GetFileName(fileName) };
                            // No name is passed to Add, because the Content-Disposition header set
                            // just above already carries the field name and file name.
                            formContent.Add(fileContent);
                        }
                    }

                    // All parts are sent in one request. Cancellation through the token abandons
                    // the upload.
                    using (var response = await client.PostAsync(resourceUri, formContent, cancellationToken).ConfigureAwait(false))
                    {
                        // As in the other void workers, a non-2xx status throws
                        // HttpRequestException, and the reply body is ignored.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }

        /// <summary>
        /// The typed multipart worker builds the same form as the void worker, then deserializes
        /// the reply or reports it as an error.
        /// </summary>
        private async Task<T> DoPostAsync<T>(Uri resourceUri, IEnumerable<KeyValuePair<string, string>> formData, IEnumerable<string> files, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.AtLeastOneNotNull(formData, files);

            using (var client = new HttpClient())
            {
                using (var formContent = new MultipartFormDataContent())
                {
                    if (formData != null)
                    {
                        foreach (var entry in formData)
                        {
                            // Field parts are built exactly as in the void multipart worker, one
                            // text part per pair.
                            formContent.Add(new StringContent(entry.Value), entry.Key);
                        }
                    }

                    if (files != null)
                    {
                        foreach (var fileName in files)
                        {
                            var fileContent = new ByteArrayContent(System.IO.File.ReadAllBytes(fileName));
                            // File parts get the same "files" field name and path-stripped file
                            // name as in the void multipart worker, so the two forms send
                            // identical requests.
                            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"files\"", FileName = System.IO.Path.GetFileName(fileName) };
                            formContent.Add(fileContent);
                        }
                    }

                    using (var response = await client.PostAsync(resourceUri, formContent, cancellationToken).ConfigureAwait(false))
                    {
                        // The reply body is read before the status check, as in every typed
                        // worker, so a failed upload still reports the service's answer.
                        var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (response.IsSuccessStatusCode)
                        {
                            return Serializer.Deserialize<T>(responseContent);
                        }
                        else
                        {
                            // A failed multipart upload raises HttpRequestFailedException with the
                            // status code, reason phrase and body.
                            throw new HttpRequestFailedException((int)response.StatusCode, response.ReasonPhrase, responseContent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The void PUT worker mirrors the void POST worker but uses HttpClient.PutAsync.
        /// </summary>
        private async Task DoPutAsync(Uri resourceUri, object objectToPut, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            using (var client = new HttpClient())
            {
                // The body and its Content-Type come from the serializer with UTF-8 encoding, just
                // as in the POST workers.
                using (var content = new StringContent(Serializer.Serialize(objectToPut), System.Text.Encoding.UTF8, Serializer.MediaType))
                {
                    using (var response = await client.PutAsync(resourceUri, content, cancellationToken).ConfigureAwait(false))
                    {
                        // Only the status decides success here. A non-2xx reply throws
                        // HttpRequestException, and its body is dropped.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }

        /// <summary>
        /// The typed PUT worker sends the serialized object, then returns the deserialized reply or
        /// throws HttpRequestFailedException.
        /// </summary>
        private async Task<T> DoPutAsync<T>(Uri resourceUri, object objectToPut, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");
            Is.NotNull(objectToPut, "objectToPut");

            using (var client = new HttpClient())
            {
                using (var content = new StringContent(Serializer.Serialize(objectToPut), System.Text.Encoding.UTF8, Serializer.MediaType))
                {
                    using (var response = await client.PutAsync(resourceUri, content, cancellationToken).ConfigureAwait(false))
                    {
                        // The reply text is read on every status so that it can become either the
                        // result or the failure detail.
                        var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (response.IsSuccessStatusCode)
                        {
                            return Serializer.Deserialize<T>(responseContent);
                        }
                        else
                        {
                            throw new HttpRequestFailedException((int)response.StatusCode, response.ReasonPhrase, responseContent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The void DELETE worker sends a bodiless request and checks only the status code.
        /// </summary>
        private async Task DoDeleteAsync(Uri resourceUri, CancellationToken cancellationToken)
        {
            Is.NotNull(resourceUri, "resourceUri");

            using (var client = new HttpClient())
            {
                using (var response = await client.DeleteAsync(resourceUri, cancellationToken).ConfigureAwait(false))
                {
                    // A non-2xx status throws HttpRequestException, and the response body is not
                    // read.
                    response.EnsureSuccessStatusCode();
                }
            }
        }

        /// <summary>
        /// The typed DELETE worker reads and deserializes the reply body, following the same
        /// success and failure handling as DoGetAsync.
        /// </summary>
        private async Task<T> DoDeleteAsync<T>(Uri resourceUri, CancellationToken cancellationToken) where T : class
        {
            Is.NotNull(resourceUri, "resourceUri");

            using (var client = new HttpClient())
            {
                using (var response = await client.DeleteAsync(resourceUri, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status check so that a failed delete can still
                    // include the service's explanation in the exception.
                    var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        return Serializer.Deserialize<T>(responseContent);
                    }
                    else
                    {
                        // The status code, reason phrase and raw body go into
                        // HttpRequestFailedException, matching every other typed worker in this
                        // class.
                        throw new HttpRequestFailedException((int)response.StatusCode, response.ReasonPhrase, responseContent);
                    }
                }
            }
        }
    }
}
