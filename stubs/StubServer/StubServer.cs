// Stand-in for the outside servers that AFMFinder calls and that are not reachable here: the EU's VIES
// checkVat service, the GSIS RgWsPublic (TAXISNET) service and the ads list with its images (an ad service).
// One HttpListener on the address given (http://127.0.0.1:8731/ when none is) answers from businesses.xml
// beside it; the two ads are blank placeholder images.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AFMFinder.Stubs
{
    public static class StubServer
    {
        private static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Vies = "urn:ec.europa.eu:taxud:vies:services:checkVat:types";
        private static readonly XNamespace M = "http://gr/gsis/rgwspublic/RgWsPublic.wsdl";
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8731/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering on prefix, on a background thread.
        /// </summary>
        public static void Start(string prefix)
        {
            var data = XElement.Load(Path.Combine(Folder, "businesses.xml"));
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    try
                    {
                        Answer(context, data);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                        context.Response.StatusCode = 500;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext context, XElement data)
        {
            var request = context.Request;
            string root = "http://" + request.Url.Authority + "/";
            byte[] reply;

            if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/ads.txt")
                reply = Encoding.UTF8.GetBytes(string.Concat(Directory.GetFiles(Folder, "ad*.png").OrderBy(f => f).Select(f => root + Path.GetFileName(f) + "," + root + Path.GetFileName(f) + "\n")));
            else if (request.HttpMethod == "GET")
            {
                string file = Path.Combine(Folder, Path.GetFileName(request.Url.AbsolutePath));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                reply = File.ReadAllBytes(file);
            }
            else
            {
                var body = XDocument.Load(request.InputStream).Descendants(Env + "Body").Single().Elements().Single();
                XElement answer;
                if (body.Name == Vies + "checkVat")
                    answer = CheckVat(data, (string)body.Element(Vies + "vatNumber"));
                else if (body.Name == M + "rgWsPublicAfmMethod")
                    answer = RgWsPublicAfmMethod(data, body.Document);
                else
                    answer = new XElement(Env + "Fault", new XElement("faultcode", "env:Client"), new XElement("faultstring", "Unknown request " + body.Name));
                reply = Encoding.UTF8.GetBytes(new XElement(Env + "Envelope", new XAttribute(XNamespace.Xmlns + "env", Env), new XElement(Env + "Body", answer)).ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
            }
            context.Response.OutputStream.Write(reply, 0, reply.Length);
        }

        private static XElement Find(XElement data, string afm)
        {
            return data.Elements("business").FirstOrDefault(b => (string)b.Attribute("afm") == afm);
        }

        /// <summary>
        /// VIES: the name as "ΕΠΩΝΥΜΙΑ||ΤΙΤΛΟΣ" and the address as "ΟΔΟΣ ΑΡΙΘΜΟΣ ΤΚ - ΠΕΡΙΟΧΗ".
        /// </summary>
        private static XElement CheckVat(XElement data, string afm)
        {
            var business = Find(data, afm);
            // The answer has no requestDate element, which the real VIES checkVatResponse carries
            // between vatNumber and valid.
            var answer = new XElement(Vies + "checkVatResponse",
                new XElement(Vies + "countryCode", "EL"),
                new XElement(Vies + "vatNumber", afm),
                new XElement(Vies + "valid", business != null ? "true" : "false"));
            if (business != null)
            {
                string title = (string)business.Attribute("commerTitle");
                answer.Add(new XElement(Vies + "name", business.Attribute("onomasia").Value + (title.Length > 0 ? "||" + title : "")),
                    new XElement(Vies + "address", string.Format("{0} {1} {2} - {3}", (string)business.Attribute("postalAddress"),
                        (string)business.Attribute("postalAddressNo"), (string)business.Attribute("postalZipCode"), (string)business.Attribute("postalAreaDescription"))));
            }
            return answer;
        }

        /// <summary>
        /// TAXISNET: checks the UsernameToken, then answers the business's fields and activities, or an error.
        /// </summary>
        private static XElement RgWsPublicAfmMethod(XElement data, XDocument request)
        {
            Func<string, string> field = name => request.Descendants().Where(e => e.Name.LocalName == name).Select(e => e.Value).FirstOrDefault();
            var answer = new XElement(M + "rgWsPublicAfmMethodResponse", new XAttribute(XNamespace.Xmlns + "m", M));
            var business = Find(data, field("afmCalledFor"));
            string error = "";

            if (field("Username") != (string)data.Attribute("user") || field("Password") != (string)data.Attribute("password"))
                error = "Ο χρήστης ή ο κωδικός πρόσβασης δεν είναι σωστός.";
            else if (business == null)
                error = "Ο Α.Φ.Μ. για τον οποίο ζητούνται πληροφορίες δεν υπάρχει.";
            else
                answer.Add(new XElement("RgWsPublicBasicRt_out", business.Attributes().Select(a => new XElement(M + a.Name.LocalName, a.Value))),
                    new XElement("arrayOfRgWsPublicFirmActRt_out", business.Elements("firmAct").Select(act => new XElement(M + "RgWsPublicFirmActRtUser",
                        new XElement(M + "firmActCode", (string)act.Attribute("firmActCode")),
                        new XElement(M + "firmActDescr", act.Value),
                        new XElement(M + "firmActKind", (string)act.Attribute("firmActKind"))))));
            answer.Add(new XElement("pErrorRec_out", new XElement(M + "errorDescr", error)));
            return answer;
        }
    }
}
