/*
 * Declares a WCF service contract with two operations that return XML: SendRequest relays an HTTP
 * call built from string arguments, and Test makes no outbound call.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Xml.Linq;

namespace dk.talrenix.NS.WebAPI.WebAPIInvoker
{
    [ServiceContract(
        Namespace = "dk.talrenix.NS.WebAPI.WebAPIInvoker/",
        Name = "IWebAPIInvoker")]
    public interface IWebAPIInvoker
    {
        [OperationContract]
        XElement SendRequest(String endpoint, string method, bool useCred, string contentType, string uA, string timeOut, string rHeaders, string rBody);

        [OperationContract]
        XElement Test(string endpoint);
    }
}
