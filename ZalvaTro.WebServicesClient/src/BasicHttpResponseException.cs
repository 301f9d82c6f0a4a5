/*
 * Represents a failed HTTP response by pairing its status code with the content, which becomes the
 * exception message.
 */
using System;
using System.Net;

namespace ZalvaTro.WebServicesClient
{
	public class BasicHttpResponseException : Exception
	{
		/// <summary>
		/// Only the constructor sets this.
		/// </summary>
		public HttpStatusCode StatusCode { get; private set; }

		public BasicHttpResponseException(HttpStatusCode statusCode, String content) : base(content)
		{
			StatusCode = statusCode;
		}
	}
}
