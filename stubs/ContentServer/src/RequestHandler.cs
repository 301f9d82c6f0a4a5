// Part of the content server stand-in (see Program.cs): hands each request to the service its path names; any
// other GET is a file download from the folder.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace ContentServer
{
    public class RequestHandler
    {
        private readonly ServerOptions _Options;
        private readonly ILogger _Log;
        private readonly FileTransferEndpoint _FileTransfer;
        private readonly PlayerEndpoint _Players;

        public RequestHandler(ServerOptions options, ILogger log)
        {
            _Options = options;
            _Log = log;
            _FileTransfer = new FileTransferEndpoint(options);
            _Players = new PlayerEndpoint(options);
        }

        public async Task HandleAsync(HttpContext context)
        {
            HttpRequest request = context.Request;
            string path = request.Path.Value ?? "/";
            try
            {
                if (path.EndsWith("/" + FileTransferEndpoint.PageName, StringComparison.OrdinalIgnoreCase))
                {
                    // The web service takes its sign-in from the SOAP header.
                    await _FileTransfer.HandleAsync(context);
                }
                else if (!IsSignedIn(request))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    context.Response.Headers.WWWAuthenticate = "Basic realm=\"ContentServer\"";
                }
                else if (PlayerEndpoint.TryGetEndpoint(path, out string endpoint))
                {
                    await _Players.HandleAsync(context, endpoint);
                }
                else if (HttpMethods.IsGet(request.Method) || HttpMethods.IsHead(request.Method))
                {
                    await SendFileAsync(context, path);
                }
                else
                {
                    context.Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "{Method} {Path} failed", request.Method, path);
                if (!context.Response.HasStarted)
                {
                    // A body the service cannot read is the caller's fault.
                    bool badRequest = ex is BadHttpRequestException || ex is System.Xml.XmlException || ex is Newtonsoft.Json.JsonException
                        || ex is System.Runtime.Serialization.SerializationException;
                    context.Response.StatusCode = badRequest ? StatusCodes.Status400BadRequest : StatusCodes.Status500InternalServerError;
                    await context.Response.WriteAsync(ex.Message);
                }
            }
            _Log.LogInformation("{Method} {Path}{Query} -> {Status}", request.Method, path, request.QueryString, context.Response.StatusCode);
        }

        /// <summary>
        /// Basic authentication with the configured user, when there is one.
        /// </summary>
        private bool IsSignedIn(HttpRequest request)
        {
            if (!_Options.SignInRequired)
                return true;

            string header = request.Headers.Authorization;
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                return colon >= 0 && _Options.IsValidSignIn(pair.Substring(0, colon), pair.Substring(colon + 1));
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a file of the folder with its modified time; 304 when it is not newer than
        /// If-Modified-Since. Besides plain paths two query forms name a file: a deployment
        /// ("dir/?client=C&amp;sign=S&amp;format=xml" is dir/C/S.xml) and a content store resource
        /// ("page?op=download&amp;location={json}", whose property_path is relative to the folder).
        /// </summary>
        private async Task SendFileAsync(HttpContext context, string path)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            string relative = path;
            if (!string.IsNullOrEmpty(request.Query["sign"]))
            {
                string client = request.Query["client"];
                relative = path.TrimEnd('/') + "/" + (string.IsNullOrEmpty(client) ? string.Empty : client + "/") + request.Query["sign"] + ".xml";
            }
            else if (string.Equals(request.Query["op"], "download", StringComparison.OrdinalIgnoreCase))
            {
                relative = ContentStorePath(request.Query["location"]);
            }

            string file = relative == null ? null : ServerOptions.MapPath(_Options.RootFolder, relative);
            if (file == null || !File.Exists(file))
            {
                response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            var info = new FileInfo(file);
            DateTime written = info.LastWriteTimeUtc;
            var modified = new DateTimeOffset(written.Ticks - written.Ticks % TimeSpan.TicksPerSecond, TimeSpan.Zero);
            ResponseHeaders headers = response.GetTypedHeaders();
            headers.LastModified = modified;
            DateTimeOffset? ifModifiedSince = request.GetTypedHeaders().IfModifiedSince;
            if (ifModifiedSince.HasValue && modified <= ifModifiedSince.Value)
            {
                response.StatusCode = StatusCodes.Status304NotModified;
                return;
            }

            response.ContentType = ContentType(info.Extension);
            response.Headers.ContentDisposition = "inline; filename=\"" + info.Name + "\"";
            response.ContentLength = info.Length;
            if (!HttpMethods.IsHead(request.Method))
                await response.SendFileAsync(file);
        }

        private static string ContentStorePath(string location)
        {
            try
            {
                string propertyPath = (string)JObject.Parse(location ?? string.Empty)["property_path"];
                if (string.IsNullOrEmpty(propertyPath))
                    return null;
                if (Uri.TryCreate(propertyPath, UriKind.Absolute, out Uri uri))
                    return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ? Uri.UnescapeDataString(uri.AbsolutePath) : null;
                return propertyPath;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        private static string ContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".xml": return "text/xml";
                case ".txt": return "text/plain";
                case ".htm":
                case ".html": return "text/html";
                case ".csv": return "text/csv";
                case ".json": return "application/json";
                case ".rss": return "application/rss+xml";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".bmp": return "image/bmp";
                case ".mp4": return "video/mp4";
                case ".webm": return "video/webm";
                case ".mp3": return "audio/mpeg";
                default: return "application/octet-stream";
            }
        }
    }
}
