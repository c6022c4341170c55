/*
 * Implements the contract by building an HttpWebRequest from the caller's strings, sending it, and
 * packing the outcome into a Result element instead of throwing. Exceptions in SendRequest go to
 * HandleErrorMsg, which appends error fields to the same element. Failures therefore come back as
 * data, and callers read InvokerStatus (OK or ERROR) rather than catching faults.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Xml.Linq;
using System.IO;
using System.Net;

namespace dk.talrenix.NS.WebAPI.WebAPIInvoker
{
    public class WebAPIInvoker : IWebAPIInvoker
    {
        /// <summary>
        /// sends a http request
        /// NO ERROR! errors are usually returned in &lt;result&gt;
        /// </summary>
        /// <param name="endpoint">http end point</param>
        /// <param name="method">http method</param>
        /// <param name="useCred">use default credentials</param>
        /// <param name="contentType">content type</param>
        /// <param name="uA">user agent</param>
        /// <param name="timeOut">timeout</param>
        /// <param name="rHeaders">request headers</param>
        /// <param name="rBody">request body</param>
        /// <returns>&lt;result&gt;</returns>
        public XElement SendRequest(String endpoint, string method, bool useCred, string contentType, string uA, string timeOut, string rHeaders, string rBody)
        {
            // Endpoint is added before the try so that an error reply also echoes the requested
            // target.
            XElement result = new XElement("Result");
            result.Add(new XElement("Endpoint", endpoint));


            try
            {
                HttpWebRequest request = WebRequest.CreateHttp(endpoint);
                request.Method = method;
                request.UseDefaultCredentials = useCred;
                request.ContentType = contentType;
                // Int32.Parse throws on null or non-numeric text such as "5s", and the catch turns
                // that into an ERROR result before anything is sent; the value is in milliseconds.
                request.Timeout = TextToInt(timeOut);
                request.UserAgent = uA;

                if (!string.IsNullOrEmpty(rHeaders))
                {
                    // Each ';'-separated entry must be a whole "Name: value" header, so "X-A:
                    // 1;X-B: 2" adds two headers; doubled semicolons leave empty entries, which
                    // are dropped.
                    var heads = rHeaders.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string h in heads)
                    {
                        request.Headers.Add(h);
                    }
                }

                if (!string.IsNullOrEmpty(rBody))
                {
                    // StreamWriter encodes UTF-8 by default, so this byte count matches what is
                    // written; ContentLength has to be set before the request stream is opened.
                    request.ContentLength = System.Text.Encoding.UTF8.GetByteCount(rBody);
                    StreamWriter outStream = new StreamWriter(request.GetRequestStream());
                    outStream.Write(rBody);
                    outStream.Close();
                }

                // GetResponse throws WebException for 4xx and 5xx statuses, so only successful
                // responses reach the lines below; error bodies are read in HandleErrorMsg.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                StreamReader inStream = new StreamReader(response.GetResponseStream());
                string responseBody = inStream.ReadToEnd();
                inStream.Close();

                result.Add(new XElement("InvokerStatus", "OK"));
                result.Add(new XElement("StatusCode", response.StatusCode));
                result.Add(new XElement("Response", responseBody));
            }
            catch (Exception e)
            {
                HandleErrorMsg(e, result);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Echoes endpoint with a fixed OK and never contacts it, so it only shows that the service
        /// itself answers.
        /// </summary>
        public XElement Test(string endpoint)
        {
            XElement result = new XElement("Result");
            result.Add(new XElement("Endpoint", endpoint));
            result.Add(new XElement("InvokerStatus", "OK"));

            return result;
        }
        
        private void HandleErrorMsg(Exception e, XElement result)
        {
            result.Add(new XElement("InvokerStatus", "ERROR"));

            string body = "";
            if (e is WebException)
            {
                WebException webEx = (WebException)e;
                // Here StatusCode holds a WebExceptionStatus name such as ProtocolError or
                // Timeout, not an HTTP code as on the success path.
                result.Add(new XElement("StatusCode", webEx.Status));

                if (webEx.Response != null)
                {
                    Stream inStream = webEx.Response.GetResponseStream();
                    StreamReader reader = new StreamReader(inStream);
                    body = reader.ReadToEnd();

                    reader.Close();
                    inStream.Close();
                }
            }

            // ErrorMessage is capped at 1024 characters, so a 1500-character message keeps its
            // first 1024; ErrorMessageFull keeps the whole message.
            int length = 0;
            if (e.Message.Length <= 1024)
                length = e.Message.Length;
            else
                length = 1024;

            result.Add(new XElement("ErrorMessage", e.Message.Substring(0, length)));
            // body stays empty for non-web exceptions or when no response arrived, and the third
            // segment is then left out.
            if (body != "")
            {
                result.Add(new XElement("ErrorMessageFull", e.Message + " :::: " + e.InnerException + " :::: " + body));
            }
            else
            {
                result.Add(new XElement("ErrorMessageFull", e.Message + " :::: " + e.InnerException));
            }
        }

        //helpers
        private int TextToInt(string intValue)
        {
            return Int32.Parse(intValue);
        }
    }
}
