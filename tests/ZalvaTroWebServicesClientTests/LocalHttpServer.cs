using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace RENRORIX.Tests.ZalvaTroWebServicesClientTests
{
	/// <summary>
	/// An HTTP listener on 127.0.0.1 at a free port; each request goes to the handler given.
	/// </summary>
	internal sealed class LocalHttpServer : IDisposable
	{
		public const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		public const string Ns = "http://signage.example/";

		private readonly HttpListener _listener = new HttpListener();

		public LocalHttpServer(Action<HttpListenerContext> handle)
		{
			// Binding to port 0 lets the system pick a free port. The probe is stopped so the
			// listener can take it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + Port + "/";
			// HttpListener requires the prefix to end in a slash.
			_listener.Prefixes.Add(Url);
			_listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					HttpListenerContext context;
					// GetContextAsync throws once the listener is closed, which ends the loop.
					try { context = await _listener.GetContextAsync(); } catch { return; }
					// Each request runs on its own task, so a slow handler does not hold up the
					// next request.
					_ = Task.Run(() =>
					{
						// A handler that throws yields status 599. The response is always closed
						// so the client is never left waiting.
						try { handle(context); }
						catch { context.Response.StatusCode = 599; }
						finally { context.Response.Close(); }
					});
				}
			});
		}

		public int Port { get; }

		public string Url { get; }

		public void Dispose() => _listener.Close();

		public static string ReadBody(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				return reader.ReadToEnd();
		}

		public static void Write(HttpListenerResponse response, int status, string contentType, string body)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			var bytes = Encoding.UTF8.GetBytes(body);
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>Parses a SOAP request; returns the operation element.</summary>
		public static XmlElement ReadSoap(HttpListenerRequest request, out XmlDocument doc)
		{
			doc = new XmlDocument();
			doc.LoadXml(ReadBody(request));
			var ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("s", Soap);
			// The operation is the first element inside the SOAP Body.
			return (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", ns);
		}

		/// <summary>
		/// Null when the operation has no element of that name.
		/// </summary>
		public static string Param(XmlElement operation, string name) => operation[name, Ns]?.InnerText;

		public static void SoapReply(HttpListenerResponse response, string operation, string content)
		{
			Write(response, 200, "text/xml; charset=utf-8",
				$"<soap:Envelope xmlns:soap='{Soap}'><soap:Body><{operation}Response xmlns='{Ns}'>{content}</{operation}Response></soap:Body></soap:Envelope>");
		}

		public static void SoapFault(HttpListenerResponse response, string message, string detail)
		{
			// SOAP 1.1 faults are sent with HTTP status 500.
			Write(response, 500, "text/xml; charset=utf-8",
				$"<soap:Envelope xmlns:soap='{Soap}'><soap:Body><soap:Fault><faultcode>soap:Client</faultcode><faultstring>{message}</faultstring><detail>{detail}</detail></soap:Fault></soap:Body></soap:Envelope>");
		}
	}
}
