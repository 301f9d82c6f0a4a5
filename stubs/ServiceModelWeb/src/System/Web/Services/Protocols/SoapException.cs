// Stands in for System.Web.Services.Protocols.SoapException (System.Web.Services): a SOAP fault with its
// message and the detail element that carries the service's own error information.
using System.Xml;

namespace System.Web.Services.Protocols
{
	public class SoapException : SystemException
	{
		/// <summary>Fault code for a request the client got wrong (SOAP 1.1 "Client").</summary>
		public static readonly XmlQualifiedName ClientFaultCode = new XmlQualifiedName("Client", "http://schemas.xmlsoap.org/soap/envelope/");

		/// <summary>SOAP 1.1 names the fault detail element "detail", without a namespace.</summary>
		public static readonly XmlQualifiedName DetailElementName = new XmlQualifiedName("detail", "");

		public SoapException(string message, XmlQualifiedName code, string actor, XmlNode detail)
			: base(message)
		{
			Detail = detail;
		}

		public XmlNode Detail { get; }
	}
}
