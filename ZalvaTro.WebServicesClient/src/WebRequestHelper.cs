using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace ZalvaTro.WebServicesClient
{
	public static class WebRequestHelper
	{
		/// <summary>
		/// Posts a screenshot as a multipart form: the player's public id, the screenshot's
		/// modified time and the image file. Basic authentication is sent with the request when a
		/// user name is given. Returns the response body; a failed status throws
		/// BasicHttpResponseException. The caller's stream is left open.
		/// </summary>
		public static string PostScreenshot(string url, FormFile file, string playerPublicId, string modified, string userName, string password)
		{
			Stream ownStream = null;
			try
			{
				using (var httpClient = new HttpClient(new LoggingHandler(new HttpClientHandler())))
				{
					if (!string.IsNullOrEmpty(userName))
					{
						byte[] tokenBytes = Encoding.UTF8.GetBytes(userName + ":" + password);
						httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(tokenBytes));
					}

					Stream stream = file.Stream;
					if (stream == null)
					{
						stream = ownStream = new FileStream(file.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					}

					var fileContent = new StreamContent(stream);
					fileContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);

					var form = new MultipartFormDataContent();
					form.Add(new StringContent(playerPublicId), "PlayerPublicId");
					form.Add(new StringContent(modified), "ModifiedDate");
					form.Add(fileContent, "File", file.Name);

					HttpResponseMessage response = httpClient.PostAsync(url, form).Result;
					string responseBody = response.Content.ReadAsStringAsync().Result;
					if (!response.IsSuccessStatusCode)
					{
						throw new BasicHttpResponseException(response.StatusCode, $"Unsuccessful status returned ({response.StatusCode}): {responseBody}");
					}
					return responseBody;
				}
			}
			finally
			{
				ownStream?.Dispose();
			}
		}
	}
}
