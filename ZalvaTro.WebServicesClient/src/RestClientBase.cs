/*
 * Wraps one HttpClient to call a REST service at a base URL, a port, a service name set by derived
 * classes, and an endpoint. The GET helpers return the reply body as a string or a stream,
 * optionally with its Last-Modified time. POST and PUT send objects as XML written by
 * DataContractSerializer, and PUT reads the reply back as the same type. Each request goes through
 * CheckHttpResponse, which turns a non-success status into a BasicHttpResponseException carrying
 * the body text. Each request blocks on the async client through .Result, and disposing the object
 * disposes the client.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using ContentManager.DataModel;
using Newtonsoft.Json;

namespace ZalvaTro.WebServicesClient
{
    public class RestClientBase : IDisposable
    {
        #region Private Member Variables

        private string _baseZalvaTroServicesUrl;
        private int _port;
        private string _userName;
        /// <summary>
        /// Read only in the constructor to build the Basic header, so changing the credentials
        /// afterwards does not affect requests already being sent.
        /// </summary>
        private string _password;

        #endregion

        #region Protected Member Variables

        /// <summary>
        /// Created once in the constructor and shared by every request, so its default headers,
        /// including Authorization, apply to all calls.
        /// </summary>
        protected HttpClient _httpClient;
        /// <summary>
        /// Not assigned in this class; GenerateRestUri places it between the base path and the
        /// endpoint, so a derived class sets it before making requests.
        /// </summary>
        protected string _serviceName;

        #endregion


        #region Constructors and Initialization

        public RestClientBase(string ZalvaTroServicesUrl, int Port, string UserName, string Password)
        {
            this._baseZalvaTroServicesUrl = ZalvaTroServicesUrl;
            this._port = Port;
            this._userName = UserName;
            this._password = Password;

            // The 30-minute timeout applies to both branches below.
            var ts = TimeSpan.FromMinutes(30);

            // Without a user name, the client uses default handler settings and sends no
            // Authorization header.
            if (string.IsNullOrEmpty(this._userName))
            {
                this._httpClient = new HttpClient() { Timeout = ts };
            }
            else
            {
                // The handler decompresses GZip replies and limits buffered request content to 64
                // * 1024 * 1024 = 67,108,864 bytes.
                var handler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip,
                    MaxRequestContentBufferSize = 64 * 1024 * 1024
                };

                this._httpClient = new HttpClient(handler) { Timeout = ts };
                this._httpClient.MaxResponseContentBufferSize = int.MaxValue;

                // The credentials are sent preemptively as UTF-8 "user:password" in Base64; for
                // example, "a:b" becomes "YTpi", sent as "Basic YTpi".
                byte[] tokenBytes = Encoding.UTF8.GetBytes(this._userName + ":" + this._password);
                this._httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(tokenBytes));
            }
        }

        #endregion

        #region Protected Utility Functions

        internal Uri GenerateRestUri(string restEndpoint)
        {
            return GenerateRestUri(restEndpoint, string.Empty);
        }

        internal Uri GenerateRestUri(string restEndpoint, string queryString)
        {
            // The explicit port replaces any port in the base URL.
            var urlBuilder = new UriBuilder(this._baseZalvaTroServicesUrl);
            urlBuilder.Port = this._port;

            // Add the service endpoint
            if (!urlBuilder.Path.EndsWith("/")) urlBuilder.Path += "/";
            urlBuilder.Path += (this._serviceName + "/" + restEndpoint);

            // Add the query string
            urlBuilder.Query = queryString;

            return urlBuilder.Uri;
        }

        /// <summary>
        /// Uses default Json.NET settings; disposing the readers also closes the stream passed in.
        /// </summary>
        internal T DeserializeJsonResponse<T>(Stream responseStream)
        {
            using (var reader = new StreamReader(responseStream))
            using (var jsonReader = new JsonTextReader(reader))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<T>(jsonReader);
            }
        }

        protected string GetAsString(string endpoint)
        {
            return GetAsString(endpoint, string.Empty);
        }

        protected string GetAsString(string endpoint, string queryString)
        {
            HttpResponseMessage result = this.ExecuteGetAndCheckResult(endpoint, queryString);
            // Blocks until the whole reply body has been read as text.
            return result.Content.ReadAsStringAsync().Result;
        }

        protected Stream GetAsStream(string endpoint)
        {
            return this.GetAsStream(endpoint, string.Empty);
        }

        protected Stream GetAsStream(string endpoint, string queryString)
        {
            HttpResponseMessage result = this.ExecuteGetAndCheckResult(endpoint, queryString);
            // The returned stream belongs to the response content, so the caller disposes it when
            // done.
            return result.Content.ReadAsStreamAsync().Result;
        }

        /// <summary>
        /// Performs a web request via GET and hten checks to see if the response was successful.
        /// If it was, then we return the response body as a stream.
        /// If it was not, then we return get the error code and throw an exception.
        /// </summary>
        protected Stream GetAsStreamWithLastModified(string endpoint, string queryString, out DateTime? lastModified)
        {
            HttpResponseMessage response = this.ExecuteGetAndCheckResult(endpoint, queryString);
            // DateTimeOffset.DateTime drops the offset; the value is null when the reply has no
            // Last-Modified header.
            lastModified = response.Content.Headers.LastModified?.DateTime;

            return response.Content.ReadAsStreamAsync().Result;
        }

        private HttpResponseMessage ExecuteGetAndCheckResult(string endpoint)
        {
            return ExecuteGetAndCheckResult(endpoint, string.Empty);
        }

        private HttpResponseMessage ExecuteGetAndCheckResult(string endpoint, string queryString)
        {
            return CheckHttpResponse(this._httpClient.GetAsync(this.GenerateRestUri(endpoint, queryString)).Result);
        }

        /// <summary>
        /// Checks the HttpResponse results from an http request for a successful status.
        /// If a successful status is returned, then the response message is returned.
        /// Otherwise, an exception with the text of the response details is thrown.
        /// </summary>
        /// <param name="response">The response from a request.</param>
        /// <returns>The response that was passed in, if successful.</returns>
        protected static HttpResponseMessage CheckHttpResponse(HttpResponseMessage response)
        {
            // IsSuccessStatusCode is true only for status codes 200 to 299.
            if (!response.IsSuccessStatusCode)
            {
                try
                {
                    // On failure the body text is read so that the server's error text goes into
                    // the exception message.
                    string responseMessage = response.Content.ReadAsStringAsync().Result;

                    if (!String.IsNullOrEmpty(responseMessage))
                    {
                        // Attempt remove XML tags
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            // With a null XmlResolver, LoadXml does not fetch external DTDs or
                            // entities named in the reply.
                            doc.XmlResolver = null;
                            doc.LoadXml(responseMessage);
                            // InnerText joins the text of all nodes; for example,
                            // "<Error><Message>Not found</Message></Error>" becomes "Not found".
                            responseMessage = doc.InnerText;
                        }
                        catch
                        {
                            // Ignore errors, as xml may not be returned
                        }
                    }

                    string message = string.Format("Unsuccessful status returned ({0}): {1}",
                                                    response.StatusCode, responseMessage);

                    // Thrown inside the try, so the finally block disposes the content before the
                    // exception leaves; successful responses are returned with their content
                    // intact.
                    throw new BasicHttpResponseException(response.StatusCode, message);
                }
                finally
                {
                    if (response.Content != null)
                    {
                        response.Content.Dispose();
                    }
                }
            }
            return response;
        }

        protected HttpResponseMessage PostObject<T>(string endpoint, T data)
        {
            return this.PostObject<T>(endpoint, string.Empty, data);
        }

        protected HttpResponseMessage PostObject<T>(string endpoint, string queryString, T data)
        {
            HttpContent httpContent = FormatObjectForPost<T>(data);

            Uri uri = this.GenerateRestUri(endpoint, queryString);
            var result = _httpClient.PostAsync(uri.AbsoluteUri, httpContent).Result;
            return CheckHttpResponse(result);
        }

        private static HttpContent FormatObjectForPost<T>(T data)
        {
            // The body is the XML text from SerializeToXMLStream, labelled application/xml.
            return new StringContent(SerializeToXMLStream(data)) { Headers = { ContentType = new MediaTypeHeaderValue("application/xml") } };
        }

        public static string SerializeToXMLStream(object ObjectToSerialize)
        {
            using (var ms = new MemoryStream())
            {
                // Uses the object's runtime type and lists PlayerHotSpotRectangle as a known type,
                // so members holding that type can be written.
                var dcs = new DataContractSerializer(ObjectToSerialize.GetType(),
                new Type[] { typeof(PlayerHotSpotRectangle) });

                dcs.WriteObject(ms, ObjectToSerialize);
                ms.Seek(0, SeekOrigin.Begin);
                // GetBuffer can return an array longer than the written data, so only ms.Length
                // bytes are decoded.
                return Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        protected T PutObject<T>(string endpoint, T data)
        {
            return this.PutObject<T>(endpoint, string.Empty, data);
        }

        protected T PutObject<T>(string endpoint, string queryString, T data)
        {
            HttpContent httpContent = FormatObjectForPost<T>(data);

            Uri uri = this.GenerateRestUri(endpoint, queryString);
            HttpResponseMessage result = _httpClient.PutAsync(uri.AbsoluteUri, httpContent).Result;

            // The return value is not needed; a failure status throws here, so the body below is
            // read only on success.
            CheckHttpResponse(result);

            // The reply must be the XML form of T, as read by DataContractSerializer.
            return FromStream<T>(result.Content.ReadAsStreamAsync().Result);
        }

        #endregion

        #region Common

        protected T FromStream<T>(Stream stream)
        {
            var settings = new XmlReaderSettings() { IgnoreWhitespace = false };

            var serializer = new DataContractSerializer(typeof(T));
            return (T)serializer.ReadObject(stream);
        }

        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Makes repeated Dispose calls harmless, because the client is disposed only while this
        /// flag is false.
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// When disposing is false, the client is left alone and only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this._httpClient != null)
                    {
                        this._httpClient.Dispose();
                    }
                }
            }
            disposed = true;
        }
        #endregion
    }
}
