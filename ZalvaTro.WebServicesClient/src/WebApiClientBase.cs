using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace ZalvaTro.WebServicesClient
{
    /// <summary>
    /// Base for services reached under "&lt;base&gt;/&lt;endpoint&gt;", with no service-name
    /// segment. Calls block on .Result, and every request passes through LoggingHandler.
    /// </summary>
    public class WebApiClientBase : IDisposable
    {

        #region Private Member Variables
        private readonly string _BaseZalvaTroServicesUrl;
        private readonly int _Port;
        #endregion

        #region Protected Member Variables
        protected string _UserName;
        protected string _Password;
        protected HttpClient _HttpClient;
        #endregion

        #region Constructors and Initialization
        public WebApiClientBase(string zalvaTroServicesUrl, int port, string userName, string password)
        {
            this._BaseZalvaTroServicesUrl = zalvaTroServicesUrl;
            this._Port = port;

            this._UserName = userName;
            this._Password = password;

            var ts = TimeSpan.FromMinutes(30);

            // Without a user name no credentials, gzip or buffer limits are set. The 30-minute
            // timeout still applies.
            if (string.IsNullOrEmpty(this._UserName))
            {
                this._HttpClient = new HttpClient(new LoggingHandler(new HttpClientHandler()));
                this._HttpClient.Timeout = ts;
            }
            else
            {
                // Use NON-Preemptive Basic authentication
                var handler = new HttpClientHandler
                {
                    Credentials = new NetworkCredential(this._UserName, this._Password),
                    AutomaticDecompression = DecompressionMethods.GZip,
                    MaxRequestContentBufferSize = 64 * 1024 * 1024
                };

                // Credentials go out only after the server answers 401. Each challenged request
                // therefore takes two round trips, and its body is sent twice.
                this._HttpClient = new HttpClient(new LoggingHandler(handler));
                this._HttpClient.Timeout = ts;

                // Lets a buffered reply grow to int.MaxValue bytes, about 2 GiB.
                this._HttpClient.MaxResponseContentBufferSize = int.MaxValue;
            }
        }
        #endregion

        #region Protected Utility Functions
        protected Uri GenerateRestUri(string restEndpoint, string queryString)
        {
            // The configured port always replaces any port written in the base URL.
            var urlBuilder = new UriBuilder(this._BaseZalvaTroServicesUrl) { Port = this._Port };

            // Add the service endpoint
            if (!urlBuilder.Path.EndsWith("/"))
            {
                urlBuilder.Path += "/";
            }
            urlBuilder.Path += restEndpoint;

            // Add the query string
            urlBuilder.Query = queryString; 
 
            // UriBuilder adds the "?" itself, so a queryString starting with "?" ends up as "??".
            return urlBuilder.Uri;
        } 

        protected string GetAsString(string endpoint)
        {
            return this.GetAsString(endpoint, string.Empty);
        }

        protected string GetAsString(string endpoint, string queryString)
        {
            HttpResponseMessage result = this.ExecuteGetAndCheckResult(endpoint, queryString);
            // Sent with whatever Accept header the last JSON or XML helper left on the client.
            return result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Performs a web request via GET and hten checks to see if the response was successful.
        /// If it was, then we return the response body as a stream.
        /// If it was not, then we return get the error code and throw an exception.
        /// </summary>
        protected Stream GetAsStreamWithLastModified(string endpoint, string queryString, out DateTime? lastModified)
        {
            HttpResponseMessage response = this.ExecuteGetAndCheckResult(endpoint, queryString);
            lastModified = response.Content.Headers.LastModified?.DateTime;

            // The caller owns the stream. A null lastModified means the reply had no Last-Modified
            // header, and .DateTime drops the offset.
            return response.Content.ReadAsStreamAsync().Result;
        }

        /// <summary>
        /// Sends content to the service, without expecting any response
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="content"></param>
        protected void PostContent(string endpoint, HttpContent content)
        {
            Uri uri = this.GenerateRestUri(endpoint, string.Empty);
            HttpResponseMessage result = _HttpClient.PostAsync(uri.AbsoluteUri, content).Result;

            // Throws on failure. A successful reply is neither read nor disposed here.
            CheckHttpResponse(result);
        }
        #endregion

        #region JSON call helpers
        /// <summary>
        /// This method gets data from the service as JSON
        /// </summary>
        /// <typeparam name="T">The Data Type returned by the endpoint</typeparam>
        /// <param name="endpoint">The Endpoint to get from</param>
        /// <param name="queryString">The query string to append</param>
        /// <returns>The deserialized response from the server</returns>
        protected T GetObjectJson<T>(string endpoint, string queryString)
        {
            return this.GetObjectInternal<T>(endpoint, queryString, true);
        }

        protected T GetObjectXml<T>(string endpoint,  string queryString)
        {
            return this.GetObjectInternal<T>(endpoint, queryString, false);
        }

        protected TRet PostObjectJson<TParam, TRet>(string endpoint, string queryString, TParam data)
        {
            var responseMessage = PostObjectInternal(endpoint, queryString, data, true);
            // The reply is read as JSON into TRet, matching the Accept header that was sent.
            return JsonConvert.DeserializeObject<TRet>(responseMessage.Content.ReadAsStringAsync().Result);
        }

        // I have no idea why I cannot get an error back from aggregator service if I don't specify return type, 
        // but somehow there seems to be an issue deserializing the type
        // So until we figure it we I just don't expect any result back from the call and just call with no parameters
        protected void PostObjectJson<T>(string endpoint, string queryString, T data)
        {
            PostObjectInternal(endpoint, queryString, data, true);
        }

        protected void PostObjectXml<T>(string endpoint, string queryString, T data)
        {
            PostObjectInternal(endpoint, queryString, data, false);
        }

        /// <summary>
        /// Rewrites the shared Accept header before sending. The value stays for every later
        /// request on this client, including GetAsString and PostContent.
        /// </summary>
        protected T GetObjectInternal<T>(string endpoint, string queryString, bool useJson)
        {
            if (useJson)
            {
                SetJsonAcceptHeader();
            }
            else
            {
                SetXmlAcceptHeader();
            }

            Uri uri = this.GenerateRestUri(endpoint, queryString);

            var result = this._HttpClient.GetAsync(uri).Result;
            result = CheckHttpResponse(result);
            // JSON replies go through Json.NET; XML replies go through FromStream.
            if (useJson)
            {
                return JsonConvert.DeserializeObject<T>(result.Content.ReadAsStringAsync().Result);
            }
            return FromStream<T>(result.Content.ReadAsStreamAsync().Result);
        }

        private HttpResponseMessage PostObjectInternal<T>(string endpoint, string queryString, T data, bool useJson)
        {
            Uri uri = this.GenerateRestUri(endpoint, queryString);

            HttpResponseMessage result;
            if (useJson)
            {
                SetJsonAcceptHeader();

                // The body is labelled application/json; charset=utf-8. Null data is
                // serialized as "null".
                var httpContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

                result = _HttpClient.PostAsync(uri.AbsoluteUri, httpContent).Result;
            }
            else
            {
                // A string is sent as it is; any other data is written with DataContractSerializer.
                var httpContent = new StringContent(data is string s ? s : ToXmlString(data));

                SetXmlAcceptHeader();
                result = _HttpClient.PostAsync(uri.AbsoluteUri, httpContent).Result;
            }

            result = CheckHttpResponse(result);

            return result;
        }

        /// <summary>
        /// DefaultRequestHeaders belong to the whole client, so all calls in flight share one
        /// Accept value.
        /// </summary>
        private void SetJsonAcceptHeader()
        {
            this._HttpClient.DefaultRequestHeaders.Accept.Clear();
            this._HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        private static string ToXmlString<T>(T data)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    serializer.WriteObject(xmlWriter, data);
                }
                return writer.ToString();
            }
        }

        private void SetXmlAcceptHeader()
        {
            this._HttpClient.DefaultRequestHeaders.Accept.Clear();
            this._HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
        }
        #endregion

        #region HTTP Handling

        private HttpResponseMessage ExecuteGetAndCheckResult(string endpoint, string queryString)
        {
            return CheckHttpResponse(this._HttpClient.GetAsync(this.GenerateRestUri(endpoint, queryString)).Result);
        }

        /// <summary>
        /// Checks the HttpResponseMessage results from an http request for a successful status.
        /// If a successful status is returned, then the response message is returned.
        /// Otherwise, an exception with the text of the response details is thrown.
        /// </summary>
        /// <param name="response">The response from a request.</param>
        /// <returns>The response that was passed in, if successful.</returns>
        private static HttpResponseMessage CheckHttpResponse(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                try
                {
                    string responseMessage = response.Content.ReadAsStringAsync().Result;

                    if (!String.IsNullOrEmpty(responseMessage))
                    {
                        // Attempt remove XML tags
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            // A null resolver keeps the parser from fetching any DTD or entity
                            // that the error body refers to.
                            doc.XmlResolver = null;
                            doc.LoadXml(responseMessage);
                            // InnerText joins all text nodes, so "<Error><Msg>Not
                            // found</Msg></Error>" becomes "Not found".
                            responseMessage = doc.InnerText;
                        }
                        catch
                        {
                            // Ignore errors, as xml may not be returned
                        }
                    }

                    string message = $"Unsuccessful status returned ({response.StatusCode}): {responseMessage}";

                    // Always thrown on failure. The finally block then disposes the content, so
                    // the body can't be read afterwards.
                    throw new BasicHttpResponseException(response.StatusCode, message);
         
                }
                finally
                {
                    response.Content?.Dispose();
                }
            }
            // A successful response is returned with its content still open for the caller.
            return response;
        }
        #endregion

        #region Common
        protected T FromStream<T>(Stream stream)
        {
            var serializer = new DataContractSerializer(typeof(T));
            // Expects XML matching T's data contract. A JSON body fails here.
            return (T)serializer.ReadObject(stream);
        }
        #endregion

        #region IDisposable Implementation 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool _Disposed;

        /// <summary>
        /// No finalizer exists, so disposing is true in practice. The flag makes repeated Dispose
        /// calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._Disposed)
            {
                if (disposing)
                {
                    _HttpClient?.Dispose();
                }
            }
            this._Disposed = true;
        }
        #endregion
    }
}
