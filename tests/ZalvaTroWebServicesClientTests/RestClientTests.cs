using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using Xunit;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using static RENRORIX.Tests.ZalvaTroWebServicesClientTests.LocalHttpServer;

namespace RENRORIX.Tests.ZalvaTroWebServicesClientTests
{
	public class RestClientTests
	{
		[Fact]
		public void PutPlayerSendsPreemptiveBasicAuthAndXmlProfile()
		{
			var publicId = Guid.NewGuid();
			string auth = null, method = null, path = null, sentName = null;
			var serializer = new DataContractSerializer(typeof(PlayerProfile));
			using (var server = new LocalHttpServer(c =>
			{
				auth = c.Request.Headers["Authorization"];
				method = c.Request.HttpMethod;
				path = c.Request.Url.PathAndQuery;
				var profile = (PlayerProfile)serializer.ReadObject(c.Request.InputStream);
				sentName = profile.Name;
				// The server assigns the id, so the assertion on back.PublicId shows the reply
				// body was deserialized rather than the sent object returned.
				profile.PublicId = publicId;
				c.Response.ContentType = "application/xml";
				serializer.WriteObject(c.Response.OutputStream, profile);
			}))
			using (var client = new PlayerRestClient("http://127.0.0.1:1/base", server.Port, "acme\\ann", "pw"))
			{
				// The base URL names port 1, so the request reaches the test server only because
				// the separate port argument is used, while the /base path is kept.
				var back = client.PutPlayer("lobby 1", new PlayerProfile { Name = "lobby 1" });

				Assert.Equal(publicId, back.PublicId);
				Assert.Equal("lobby 1", sentName);
				Assert.Equal("PUT", method);
				// The name travels in the query string, with its space encoded as %20.
				Assert.Equal("/base/PlayerService.svc/players?name=lobby%201", path);
				// The server never sends a 401 challenge, so the header must go out with the first
				// request; the domain backslash stays unescaped inside the encoded
				// "user:password".
				Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("acme\\ann:pw")), auth);
			}
		}

		[Fact]
		public void NotModifiedReplyIsThrownWithItsStatus()
		{
			using (var server = new LocalHttpServer(c => c.Response.StatusCode = 304))
			using (var client = new PlayerRestClient(server.Url, server.Port, "ann", "pw"))
			{
				// A 304 has no body, so the client must throw carrying the status rather than
				// return an empty result.
				var ex = Assert.Throws<BasicHttpResponseException>(() => client.GetScreenshot("lobby", out _));
				Assert.Equal(HttpStatusCode.NotModified, ex.StatusCode);
			}
		}

		[Fact]
		public void PostScreenshotSendsImageAsMultipartForm()
		{
			var publicId = Guid.NewGuid();
			string auth = null, path = null, body = null;
			using (var server = new LocalHttpServer(c =>
			{
				auth = c.Request.Headers["Authorization"];
				path = c.Request.Url.AbsolutePath;
				body = ReadBody(c.Request);
				Write(c.Response, 200, "text/plain", "stored");
			}))
			using (var client = new PlayerWebApiClient(server.Url, server.Port, "ann", "pw"))
			{
				var png = Path.GetTempFileName();
				File.WriteAllText(png, "PNG-BYTES");
				using (var stream = File.OpenRead(png))
					client.PostScreenshot(stream, png, publicId);

				Assert.Equal("/players/screenshot", path);
				Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("ann:pw")), auth);
				// The temp file has a different name, so the part name is fixed by the client.
				Assert.Contains("filename=ScreenShot.png", body);
				Assert.Contains("Content-Type: image/png", body);
				Assert.Contains("PNG-BYTES", body);
				Assert.Contains(publicId.ToString(), body);
				File.Delete(png);
			}
		}
	}
}
