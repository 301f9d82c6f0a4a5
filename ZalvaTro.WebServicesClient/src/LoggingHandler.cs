using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ZalvaTro.WebServicesClient
{
	/// <summary>
	/// Writes each request and the status of its response to the debug log.
	/// </summary>
	public class LoggingHandler : DelegatingHandler
	{
		public LoggingHandler(HttpMessageHandler innerHandler)
			: base(innerHandler)
		{
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// Logger may be null; then nothing is logged and the request still goes out.
			Logging.Logger?.DebugFormat("Web API request: {0} {1}", request.Method, request.RequestUri);

			// ConfigureAwait(false) keeps the continuation off the caller's context, so a caller
			// blocking on the send cannot deadlock.
			HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

			// Reached only when a response arrives; an exception from the inner handler skips this
			// line.
			Logging.Logger?.DebugFormat("Web API response: {0} ({1}) for {2} {3}", (int)response.StatusCode, response.ReasonPhrase, request.Method, request.RequestUri);
			return response;
		}
	}
}
