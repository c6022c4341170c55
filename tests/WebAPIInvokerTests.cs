/*
 * Checks the XML that WebAPIInvoker returns by calling it directly rather than over SOAP. Serve
 * starts a loopback HTTP target that answers one request and echoes back the method, content type,
 * user agent, two headers and body. This lets a test see exactly what SendRequest sent. Tests that
 * use Serve wait on its task before asserting.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace dk.talrenix.NS.WebAPI.WebAPIInvoker
{
    public class WebAPIInvokerTests
    {
        // a target on 127.0.0.1 that answers once with the given status, echoing what it received
        private static string Serve(int status, out Task served)
        {
            // Binding to port 0 lets the OS choose a free port, which the HttpListener then takes
            // over once the probe stops.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            served = Task.Run(() =>
            {
                // GetContext blocks for exactly one request, and the task closes the listener
                // after replying, so later calls to this url find nothing listening.
                var ctx = listener.GetContext();
                // Missing headers become empty strings, so the error test's echo has three spaces
                // between agent/1 and bad.
                string echo = ctx.Request.HttpMethod + " " + ctx.Request.ContentType + " " + ctx.Request.UserAgent + " "
                    + ctx.Request.Headers["X-One"] + " " + ctx.Request.Headers["X-Two"] + " " + new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(echo);
                // The caller picks 200 to drive the success path or 500 to drive the error path.
                ctx.Response.StatusCode = status;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.Close(bytes, false);
                listener.Close();
            });
            return url;
        }

        [Fact]
        public void SendRequestReturnsTheTargetsResponse()
        {
            string url = Serve(200, out Task served);
            XElement result = new WebAPIInvoker().SendRequest(url, "POST", false, "text/plain", "agent/1", "5000", "X-One: a;X-Two: b", "hello");
            // Waiting rethrows any exception from the listener task here.
            served.Wait();
            Assert.Equal(url, (string)result.Element("Endpoint"));
            Assert.Equal("OK", (string)result.Element("InvokerStatus"));
            // StatusCode holds the status name, not the number 200.
            Assert.Equal("OK", (string)result.Element("StatusCode"));
            Assert.Equal("POST text/plain agent/1 a b hello", (string)result.Element("Response"));
        }

        [Fact]
        public void TestEchoesTheEndpoint()
        {
            XElement result = new WebAPIInvoker().Test("http://localhost/x");
            Assert.Equal("http://localhost/x", (string)result.Element("Endpoint"));
            Assert.Equal("OK", (string)result.Element("InvokerStatus"));
        }

        [Fact]
        public void SendRequestReportsErrors()
        {
            string url = Serve(500, out Task served);
            XElement result = new WebAPIInvoker().SendRequest(url, "POST", false, "text/plain", "agent/1", "5000", "", "bad");
            served.Wait();
            Assert.Equal("ERROR", (string)result.Element("InvokerStatus"));
            Assert.Equal("ProtocolError", (string)result.Element("StatusCode"));
            // After the separator, ErrorMessageFull carries the 500 reply's body, which is the
            // echoed request.
            Assert.EndsWith(" :::: POST text/plain agent/1   bad", (string)result.Element("ErrorMessageFull"));

            // The listener has already closed, and the sixth argument is not numeric; the result
            // is ERROR with no StatusCode element.
            result = new WebAPIInvoker().SendRequest(url, "GET", false, "", "", "soon", "", "");
            Assert.Equal("ERROR", (string)result.Element("InvokerStatus"));
            Assert.Null(result.Element("StatusCode"));
        }
    }
}
