/*
 * Supplies an HttpServiceClient whose requests and responses are serialized by its own new
 * XmlSerializer instance.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Jaldeza.Common.Serializers;

namespace Jaldeza.Common.Services.Clients
{
    public class XmlServiceClient : HttpServiceClient
    {
        public XmlServiceClient() : base(new XmlSerializer()) { }
    }
}
