// Stands in for System.ServiceModel.Web.WebInvokeAttribute (System.ServiceModel.Web): marks a contract operation
// reached by the given HTTP method at the given URI template.
namespace System.ServiceModel.Web
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class WebInvokeAttribute : Attribute
	{
		public string Method { get; set; }

		public string UriTemplate { get; set; }
	}
}
