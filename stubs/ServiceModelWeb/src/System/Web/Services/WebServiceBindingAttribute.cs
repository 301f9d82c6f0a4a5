// Stands in for System.Web.Services.WebServiceBindingAttribute (System.Web.Services): names the SOAP binding of a
// web service client and the XML namespace of its messages.
namespace System.Web.Services
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class WebServiceBindingAttribute : Attribute
	{
		public string Name { get; set; }

		public string Namespace { get; set; }
	}
}
