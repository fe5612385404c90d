/*
 * Stands in for the Aatrix subscription web service (a billing server): answers the SOAP-RPC
 * envelopes of the subscription proxy on 127.0.0.1. It is always up ("Service Available") and
 * answers every subscription update as unpaid (0). Usage: PAWSubscriptionServer <port>
 */
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace PAWSubscriptionServer
{
    public class SubscriptionServer : IDisposable
    {
        private const string Envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><soap:Body>{0}</soap:Body></soap:Envelope>";
        private readonly HttpListener listener = new HttpListener();

        public SubscriptionServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            new SubscriptionServer(int.Parse(args[0]));
            Console.WriteLine("Subscription service listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        protected virtual string GetServerStatus(XmlElement call)
        {
            return "Service Available";
        }

        // the subscription is not paid: no e-filing
        protected virtual int UpdatePAWSubscription(XmlElement call)
        {
            return 0;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string reply;
                context.Response.StatusCode = 200;
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    XmlElement call = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                    string result;
                    switch (call.LocalName)
                    {
                        case "getServerStatus":
                            result = "<r_sStatus xsi:type=\"xsd:string\">" + SecurityElement.Escape(GetServerStatus(call)) + "</r_sStatus>";
                            break;
                        case "updatePAWSubscription":
                            result = "<r_nSuccess xsi:type=\"xsd:int\">" + UpdatePAWSubscription(call) + "</r_nSuccess>";
                            break;
                        default:
                            throw new InvalidOperationException("Unknown operation " + call.LocalName);
                    }
                    reply = string.Format("<ns:{0}Response xmlns:ns=\"{1}\">{2}</ns:{0}Response>", call.LocalName, call.NamespaceURI, result);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    reply = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
                }
                byte[] body = Encoding.UTF8.GetBytes(string.Format(Envelope, reply));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
