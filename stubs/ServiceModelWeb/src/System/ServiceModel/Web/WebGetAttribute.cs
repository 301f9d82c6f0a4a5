// Stands in for System.ServiceModel.Web.WebGetAttribute (System.ServiceModel.Web): marks a contract operation
// reached by HTTP GET at the given URI template.
namespace System.ServiceModel.Web
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class WebGetAttribute : Attribute
	{
		public string UriTemplate { get; set; }
	}
}
