using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;

namespace ZalvaTro.WebServicesClient.filetransfer
{
	/// <summary>
	/// Client of the content server's file transfer web service (FileTransferService.asmx).
	/// Every call is a SOAP 1.1 document/literal POST to Url: the operation element holds the
	/// parameters in the binding namespace, the SOAPAction header is that namespace plus the
	/// operation name, and ZalvatroCredentialsValue travels as a SOAP header. An XxxAsync call
	/// returns at once and raises XxxCompleted later on a worker thread, with the caller's
	/// userState object. A SOAP fault becomes a SoapException (its detail carries the service's
	/// ErrorCode and ErrorMessage); a failed transport becomes a WebException.
	/// </summary>
	[WebServiceBinding(Name = "FileTransferServiceSoap", Namespace = "http://signage.example/")]
	public class FileTransferService : IDisposable
	{
		private const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		private readonly object _lock = new object();
		private readonly string _namespace;
		private HttpClient _httpClient;
		private CancellationTokenSource _abortSource = new CancellationTokenSource();

		public FileTransferService()
		{
			var binding = (WebServiceBindingAttribute)Attribute.GetCustomAttribute(GetType(), typeof(WebServiceBindingAttribute));
			_namespace = binding.Namespace;
			Timeout = 100000;
		}

		public string Url { get; set; }

		/// <summary>
		/// Time allowed for one call, in milliseconds; a negative value allows any time.
		/// </summary>
		public int Timeout { get; set; }

		public ZalvatroCredentials ZalvatroCredentialsValue { get; set; }

		#region Events

		public event EventHandler<GetMaxRequestLengthCompletedEventArgs> GetMaxRequestLengthCompleted;
		public event EventHandler<FileListFilteredCompletedEventArgs> FileListFilteredCompleted;
		public event EventHandler<GetFileSizeCompletedEventArgs> GetFileSizeCompleted;
		public event EventHandler<DownloadChunkCompletedEventArgs> DownloadChunkCompleted;
		public event AsyncCompletedEventHandler AppendChunkCompleted;
		public event EventHandler<FileHashCompletedEventArgs> FileHashCompleted;
		public event EventHandler<FileHashPartialSparseCompletedEventArgs> FileHashPartialSparseCompleted;
		public event AsyncCompletedEventHandler DeleteFileCompleted;
		public event AsyncCompletedEventHandler MoveFileCompleted;
		public event AsyncCompletedEventHandler CreateDirectoryCompleted;
		public event EventHandler<ProcessLogArchiveCompletedEventArgs> ProcessLogArchiveCompleted;

		#endregion

		#region Operations

		/// <summary>
		/// Checks the given sign-in with the server and returns its verdict ("success" when it is
		/// accepted). Blocks until the reply arrives or Timeout passes.
		/// </summary>
		public string TestAuthenticateUsername(string company, string username, string password)
		{
			XmlElement response = InvokeCoreAsync("TestAuthenticateUsername",
				("company", company), ("username", username), ("password", password)).GetAwaiter().GetResult();
			return ReadString(response, "TestAuthenticateUsernameResult");
		}

		public void GetMaxRequestLengthAsync(object userState)
		{
			InvokeAsync("GetMaxRequestLength", r => ReadInt(r, "GetMaxRequestLengthResult"),
				(result, error) => Raise(GetMaxRequestLengthCompleted, new GetMaxRequestLengthCompletedEventArgs(result, error, false, userState)));
		}

		/// <summary>
		/// Lists the entries of directory (relative to the chosen server folder) whose names match
		/// searchPattern; a null pattern lists every entry.
		/// </summary>
		public void FileListFilteredAsync(DirectoryChoice directoryChoice, string directory, string searchPattern, object userState)
		{
			InvokeAsync("FileListFiltered", r => ReadFileInfos(r, "FileListFilteredResult"),
				(result, error) => Raise(FileListFilteredCompleted, new FileListFilteredCompletedEventArgs(result, error, false, userState)),
				("directoryChoice", directoryChoice), ("directory", directory), ("searchPattern", searchPattern));
		}

		public void GetFileSizeAsync(DirectoryChoice directoryChoice, string path, object userState)
		{
			InvokeAsync("GetFileSize", r => ReadLong(r, "GetFileSizeResult"),
				(result, error) => Raise(GetFileSizeCompleted, new GetFileSizeCompletedEventArgs(result, error, false, userState)),
				("directoryChoice", directoryChoice), ("path", path));
		}

		/// <summary>
		/// Reads up to bufferSize bytes of the remote file from offset on.
		/// </summary>
		public void DownloadChunkAsync(DirectoryChoice directoryChoice, string fileName, long offset, int bufferSize, object userState)
		{
			InvokeAsync("DownloadChunk", r => Tuple.Create(ReadBytes(r, "DownloadChunkResult"), ReadBool(r, "fileNotFound")),
				(result, error) => Raise(DownloadChunkCompleted, new DownloadChunkCompletedEventArgs(result?.Item1, result != null && result.Item2, error, false, userState)),
				("directoryChoice", directoryChoice), ("fileName", fileName), ("offset", offset), ("bufferSize", bufferSize));
		}

		/// <summary>
		/// Writes buffer into the remote file at offset, creating the file when offset is 0.
		/// </summary>
		public void AppendChunkAsync(DirectoryChoice directoryChoice, string fileName, byte[] buffer, long offset, object userState)
		{
			InvokeAsync("AppendChunk", r => r,
				(result, error) => Raise(AppendChunkCompleted, new AsyncCompletedEventArgs(error, false, userState)),
				("directoryChoice", directoryChoice), ("fileName", fileName), ("buffer", buffer), ("offset", offset));
		}

		/// <summary>
		/// The remote file's hash, in the format of SharedUtils.HashValue.
		/// </summary>
		public void FileHashAsync(DirectoryChoice directoryChoice, string fileName, object userState)
		{
			InvokeAsync("FileHash", r => ReadString(r, "FileHashResult"),
				(result, error) => Raise(FileHashCompleted, new FileHashCompletedEventArgs(result, error, false, userState)),
				("directoryChoice", directoryChoice), ("fileName", fileName));
		}

		/// <summary>
		/// The sparse hash of length bytes of the remote file from start on, in the format of
		/// SharedUtils.SparseHashValue with the same maxBytesToHash.
		/// </summary>
		public void FileHashPartialSparseAsync(DirectoryChoice directoryChoice, string fileName, long start, long length, int maxBytesToHash, object userState)
		{
			InvokeAsync("FileHashPartialSparse", r => ReadString(r, "FileHashPartialSparseResult"),
				(result, error) => Raise(FileHashPartialSparseCompleted, new FileHashPartialSparseCompletedEventArgs(result, error, false, userState)),
				("directoryChoice", directoryChoice), ("fileName", fileName), ("start", start), ("length", length), ("maxBytesToHash", maxBytesToHash));
		}

		public void DeleteFileAsync(DirectoryChoice directoryChoice, string path, object userState)
		{
			InvokeAsync("DeleteFile", r => r,
				(result, error) => Raise(DeleteFileCompleted, new AsyncCompletedEventArgs(error, false, userState)),
				("directoryChoice", directoryChoice), ("path", path));
		}

		public void MoveFileAsync(DirectoryChoice directoryChoice, string oldPath, string newPath, object userState)
		{
			InvokeAsync("MoveFile", r => r,
				(result, error) => Raise(MoveFileCompleted, new AsyncCompletedEventArgs(error, false, userState)),
				("directoryChoice", directoryChoice), ("oldPath", oldPath), ("newPath", newPath));
		}

		public void CreateDirectoryAsync(DirectoryChoice directoryChoice, string directory, object userState)
		{
			InvokeAsync("CreateDirectory", r => r,
				(result, error) => Raise(CreateDirectoryCompleted, new AsyncCompletedEventArgs(error, false, userState)),
				("directoryChoice", directoryChoice), ("directory", directory));
		}

		/// <summary>
		/// Asks the server to unpack and file a log archive uploaded to the Upload folder.
		/// </summary>
		public void ProcessLogArchiveAsync(string serverFileName, string playerPublicId, object userState)
		{
			InvokeAsync("ProcessLogArchive", r => r,
				(result, error) => Raise(ProcessLogArchiveCompleted, new ProcessLogArchiveCompletedEventArgs(error, false, userState)),
				("serverFileName", serverFileName), ("playerPublicId", playerPublicId));
		}

		#endregion

		/// <summary>
		/// Ends every call in progress; they fail with a WebException (RequestCanceled). Later calls
		/// run as usual.
		/// </summary>
		public void Abort()
		{
			CancellationTokenSource abortSource;
			lock (_lock)
			{
				abortSource = _abortSource;
				_abortSource = new CancellationTokenSource();
			}
			abortSource.Cancel();
		}

		/// <summary>
		/// Releases the connection; the service can still be used afterwards and opens a new one.
		/// </summary>
		public void Dispose()
		{
			HttpClient httpClient;
			lock (_lock)
			{
				httpClient = _httpClient;
				_httpClient = null;
			}
			if (httpClient != null)
			{
				httpClient.Dispose();
			}
		}

		#region SOAP call

		private void InvokeAsync<T>(string operation, Func<XmlElement, T> readResult, Action<T, Exception> raise, params (string Name, object Value)[] parameters)
		{
			Task.Run(async () =>
			{
				T result = default(T);
				Exception error = null;
				try
				{
					result = readResult(await InvokeCoreAsync(operation, parameters).ConfigureAwait(false));
				}
				catch (Exception ex)
				{
					error = ex;
				}
				raise(result, error);
			});
		}

		private void Raise<T>(EventHandler<T> handler, T e)
		{
			try
			{
				handler?.Invoke(this, e);
			}
			catch (Exception ex)
			{
				Logging.Logger?.Error("FileTransferService: a completion handler failed.", ex);
			}
		}

		private void Raise(AsyncCompletedEventHandler handler, AsyncCompletedEventArgs e)
		{
			try
			{
				handler?.Invoke(this, e);
			}
			catch (Exception ex)
			{
				Logging.Logger?.Error("FileTransferService: a completion handler failed.", ex);
			}
		}

		/// <summary>
		/// Sends one request and returns the operation's response element.
		/// </summary>
		private async Task<XmlElement> InvokeCoreAsync(string operation, params (string Name, object Value)[] parameters)
		{
			string url = Url;
			int timeout = Timeout;
			HttpClient httpClient;
			CancellationToken abortToken;
			lock (_lock)
			{
				if (_httpClient == null)
				{
					_httpClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
				}
				httpClient = _httpClient;
				abortToken = _abortSource.Token;
			}

			using (var callSource = CancellationTokenSource.CreateLinkedTokenSource(abortToken))
			using (var request = new HttpRequestMessage(HttpMethod.Post, url))
			{
				var content = new ByteArrayContent(BuildEnvelope(operation, parameters));
				content.Headers.ContentType = new MediaTypeHeaderValue("text/xml") { CharSet = "utf-8" };
				request.Content = content;
				request.Headers.TryAddWithoutValidation("SOAPAction", "\"" + _namespace + operation + "\"");
				if (timeout >= 0)
				{
					callSource.CancelAfter(timeout);
				}

				HttpResponseMessage response;
				string body;
				try
				{
					response = await httpClient.SendAsync(request, callSource.Token).ConfigureAwait(false);
					body = await response.Content.ReadAsStringAsync(callSource.Token).ConfigureAwait(false);
				}
				catch (OperationCanceledException ex)
				{
					if (abortToken.IsCancellationRequested || !callSource.IsCancellationRequested)
					{
						throw new WebException("The request was aborted: The request was canceled.", ex, WebExceptionStatus.RequestCanceled, null);
					}
					throw new WebException("The operation has timed out.", ex, WebExceptionStatus.Timeout, null);
				}
				catch (HttpRequestException ex)
				{
					var status = ex.HttpRequestError == HttpRequestError.ConnectionError || ex.HttpRequestError == HttpRequestError.NameResolutionError
						? WebExceptionStatus.ConnectFailure : WebExceptionStatus.ReceiveFailure;
					throw new WebException(ex.Message, ex, status, null);
				}

				using (response)
				{
					return ReadResponse(operation, response, body);
				}
			}
		}

		private byte[] BuildEnvelope(string operation, (string Name, object Value)[] parameters)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
				{
					writer.WriteStartElement("soap", "Envelope", SoapEnvelopeNamespace);

					var credentials = ZalvatroCredentialsValue;
					if (credentials != null)
					{
						writer.WriteStartElement("soap", "Header", SoapEnvelopeNamespace);
						writer.WriteStartElement("ZalvatroCredentials", _namespace);
						WriteValue(writer, "Company", credentials.Company);
						WriteValue(writer, "Username", credentials.Username);
						WriteValue(writer, "Password", credentials.Password);
						WriteValue(writer, "AuthToken", credentials.AuthToken);
						writer.WriteEndElement();
						writer.WriteEndElement();
					}

					writer.WriteStartElement("soap", "Body", SoapEnvelopeNamespace);
					writer.WriteStartElement(operation, _namespace);
					foreach (var parameter in parameters)
					{
						WriteValue(writer, parameter.Name, parameter.Value);
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				return stream.ToArray();
			}
		}

		/// <summary>
		/// A null value is left out, as an unset optional element.
		/// </summary>
		private void WriteValue(XmlWriter writer, string name, object value)
		{
			if (value == null)
			{
				return;
			}

			string text;
			if (value is byte[] bytes)
			{
				text = Convert.ToBase64String(bytes);
			}
			else if (value is bool flag)
			{
				text = XmlConvert.ToString(flag);
			}
			else if (value is Enum)
			{
				text = value.ToString();
			}
			else
			{
				text = Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			writer.WriteElementString(name, _namespace, text);
		}

		/// <summary>
		/// A SOAP fault is thrown as a SoapException whatever the HTTP status; any other failed
		/// status as a WebException (ProtocolError).
		/// </summary>
		private XmlElement ReadResponse(string operation, HttpResponseMessage response, string body)
		{
			XmlElement soapBody = null;
			try
			{
				var doc = new XmlDocument { XmlResolver = null };
				doc.LoadXml(body);
				var envelope = doc.DocumentElement;
				if (envelope.LocalName == "Envelope" && envelope.NamespaceURI == SoapEnvelopeNamespace)
				{
					soapBody = ChildElement(envelope, "Body", SoapEnvelopeNamespace);
				}
			}
			catch (XmlException)
			{
			}

			var fault = soapBody != null ? ChildElement(soapBody, "Fault", SoapEnvelopeNamespace) : null;
			if (fault != null)
			{
				throw ReadFault(fault);
			}

			if (!response.IsSuccessStatusCode)
			{
				throw new WebException(string.Format("The remote server returned an error: ({0}) {1}.", (int)response.StatusCode, response.ReasonPhrase),
					null, WebExceptionStatus.ProtocolError, null);
			}

			var result = soapBody != null ? ChildElement(soapBody, operation + "Response", _namespace) : null;
			if (result == null)
			{
				throw new InvalidOperationException("The server's reply to " + operation + " is not a SOAP response of that operation.");
			}
			return result;
		}

		private static SoapException ReadFault(XmlElement fault)
		{
			var faultCode = ChildElement(fault, "faultcode", string.Empty);
			var faultString = ChildElement(fault, "faultstring", string.Empty);
			var faultActor = ChildElement(fault, "faultactor", string.Empty);
			var detail = ChildElement(fault, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);

			var code = XmlQualifiedName.Empty;
			if (faultCode != null)
			{
				// The code is a qualified name such as "soap:Client"; its prefix is declared in scope.
				string text = faultCode.InnerText.Trim();
				int colon = text.IndexOf(':');
				code = colon < 0
					? new XmlQualifiedName(text, faultCode.GetNamespaceOfPrefix(string.Empty))
					: new XmlQualifiedName(text.Substring(colon + 1), faultCode.GetNamespaceOfPrefix(text.Substring(0, colon)));
			}

			return new SoapException(faultString?.InnerText, code, faultActor?.InnerText, detail);
		}

		#endregion

		#region Reading results

		private static XmlElement ChildElement(XmlElement parent, string localName, string namespaceUri)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement element && element.LocalName == localName && element.NamespaceURI == namespaceUri)
				{
					return element;
				}
			}
			return null;
		}

		/// <summary>
		/// The text of a result element, or null when it is missing or marked xsi:nil.
		/// </summary>
		private string ReadString(XmlElement parent, string name)
		{
			var element = ChildElement(parent, name, _namespace);
			if (element == null || element.GetAttribute("nil", XmlSchema.InstanceNamespace) == "true")
			{
				return null;
			}
			return element.InnerText;
		}

		private int ReadInt(XmlElement parent, string name)
		{
			string text = ReadString(parent, name);
			return text == null ? 0 : XmlConvert.ToInt32(text);
		}

		private long ReadLong(XmlElement parent, string name)
		{
			string text = ReadString(parent, name);
			return text == null ? 0L : XmlConvert.ToInt64(text);
		}

		private bool ReadBool(XmlElement parent, string name)
		{
			string text = ReadString(parent, name);
			return text != null && XmlConvert.ToBoolean(text);
		}

		private byte[] ReadBytes(XmlElement parent, string name)
		{
			string text = ReadString(parent, name);
			return text == null ? null : Convert.FromBase64String(text);
		}

		private WebFileInfo[] ReadFileInfos(XmlElement parent, string name)
		{
			var list = ChildElement(parent, name, _namespace);
			if (list == null)
			{
				return null;
			}

			var infos = new System.Collections.Generic.List<WebFileInfo>();
			foreach (XmlNode node in list.ChildNodes)
			{
				if (node is XmlElement item && item.LocalName == "WebFileInfo" && item.NamespaceURI == _namespace)
				{
					string modified = ReadString(item, "LastModifiedTime");
					infos.Add(new WebFileInfo
					{
						Name = ReadString(item, "Name"),
						LongName = ReadString(item, "LongName"),
						LastModifiedTime = modified == null ? DateTime.MinValue : XmlConvert.ToDateTime(modified, XmlDateTimeSerializationMode.RoundtripKind),
						IsDirectory = ReadBool(item, "IsDirectory")
					});
				}
			}
			return infos.ToArray();
		}

		#endregion
	}
}
