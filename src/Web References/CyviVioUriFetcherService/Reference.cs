using System.Web.Services;
using System.Web.Services.Protocols;

namespace ZaldaVel.CyviVioUriFetcherService
{
    /// <summary>
    /// SOAP client of the service that tells the logger service's current URL (document/literal).
    /// </summary>
    [WebServiceBinding(Name = "CyviVioUriFetcherSoap", Namespace = "http://tempuri.org/")]
    public class CyviVioUriFetcher : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/GetSkymemWebServiceUri")]
        public string GetSkymemWebServiceUri()
        {
            object[] results = this.Invoke("GetSkymemWebServiceUri", new object[0]);
            return (string)results[0];
        }
    }
}
