// Part of the content server stand-in (see Program.cs): the file transfer web service, FileTransferService.asmx.
// SOAP 1.1 document/literal in the namespace of the project's own client, SOAPAction = namespace + operation, the
// sign-in in the ZalvatroCredentials header, errors as faults whose detail carries ErrorCode and ErrorMessage.
// Remote paths are relative to the folder (content) or to its "upload" subfolder (uploads), with either slash.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.AspNetCore.Http;
using ZalvaTro.WebServicesClient.filetransfer;
using ZalvaTro.WebServicesShared;

namespace ContentServer
{
    public class FileTransferEndpoint
    {
        public const string PageName = "FileTransferService.asmx";
        public const string UploadFolderName = "upload";
        public const string LogFolderName = "logs";

        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string AuthenticationSuccess = "success";

        /// <summary>The binding namespace the client writes and reads.</summary>
        private static readonly string Namespace = ((WebServiceBindingAttribute)Attribute.GetCustomAttribute(
            typeof(FileTransferService), typeof(WebServiceBindingAttribute))).Namespace;

        private readonly ServerOptions _Options;

        public FileTransferEndpoint(ServerOptions options)
        {
            _Options = options;
        }

        /// <summary>An error the service reports to the caller as a fault with this code.</summary>
        private class ServiceError : Exception
        {
            public readonly string Code;

            public ServiceError(string code, string message) : base(message)
            {
                Code = code;
            }
        }

        public async Task HandleAsync(HttpContext context)
        {
            HttpResponse response = context.Response;
            if (!HttpMethods.IsPost(context.Request.Method))
            {
                response.StatusCode = StatusCodes.Status405MethodNotAllowed;
                return;
            }

            string action = ((string)context.Request.Headers["SOAPAction"] ?? string.Empty).Trim().Trim('"');
            string operation = action.StartsWith(Namespace, StringComparison.Ordinal) ? action.Substring(Namespace.Length) : null;

            byte[] reply;
            try
            {
                var document = new XmlDocument { XmlResolver = null };
                using (var body = new MemoryStream())
                {
                    await context.Request.Body.CopyToAsync(body);
                    body.Position = 0;
                    document.Load(body);
                }
                XmlElement header = Child(document.DocumentElement, "Header", SoapNamespace);
                XmlElement call = Child(Child(document.DocumentElement, "Body", SoapNamespace), operation, Namespace);
                if (operation == null || call == null)
                {
                    throw new SoapException("Server did not recognize the value of HTTP Header SOAPAction: " + action + ".",
                        SoapException.ClientFaultCode, string.Empty, null);
                }
                reply = Envelope(writer => Invoke(operation, call, header, writer));
                response.StatusCode = StatusCodes.Status200OK;
            }
            catch (ServiceError error)
            {
                Console.WriteLine("{0} {1}: {2}", PageName, operation, error.Message);
                reply = Fault(SharedUtils.NewCustomError(error.Message, error.Code), "Client");
                response.StatusCode = StatusCodes.Status500InternalServerError;
            }
            catch (SoapException fault)
            {
                reply = Fault(fault, "Client");
                response.StatusCode = StatusCodes.Status500InternalServerError;
            }
            catch (Exception ex)
            {
                reply = Fault(new SoapException(ex.Message, SoapException.ClientFaultCode, string.Empty, null), "Server");
                response.StatusCode = StatusCodes.Status500InternalServerError;
            }

            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength = reply.Length;
            await response.Body.WriteAsync(reply, 0, reply.Length);
        }

        private void Invoke(string operation, XmlElement call, XmlElement header, XmlWriter writer)
        {
            if (operation == "TestAuthenticateUsername")
            {
                string company = Arg(call, "company");
                string user = string.IsNullOrEmpty(company) ? Arg(call, "username") : company + "\\" + Arg(call, "username");
                Result(writer, operation, _Options.IsValidSignIn(user, Arg(call, "password")) ? AuthenticationSuccess : "Invalid company, user name or password.");
                return;
            }
            if (operation == "GetMaxRequestLength")
            {
                Result(writer, operation, XmlConvert.ToString(_Options.MaxRequestKb));
                return;
            }

            CheckCredentials(header);
            switch (operation)
            {
                case "FileListFiltered":
                    WriteFileList(writer, Folder(call), Arg(call, "directory"), Arg(call, "searchPattern"));
                    break;

                case "GetFileSize":
                    Result(writer, operation, XmlConvert.ToString(new FileInfo(ExistingFile(call, "path")).Length));
                    break;

                case "DownloadChunk":
                    DownloadChunk(writer, call);
                    break;

                case "AppendChunk":
                    AppendChunk(call);
                    Result(writer, operation, null);
                    break;

                case "FileHash":
                    using (var stream = File.OpenRead(ExistingFile(call, "fileName")))
                        Result(writer, operation, SharedUtils.HashValue(stream));
                    break;

                case "FileHashPartialSparse":
                    using (var stream = File.OpenRead(ExistingFile(call, "fileName")))
                    {
                        long start = XmlConvert.ToInt64(Arg(call, "start"));
                        long end = Math.Min(stream.Length, start + XmlConvert.ToInt64(Arg(call, "length")));
                        stream.Position = Math.Min(start, end);
                        Result(writer, operation, SharedUtils.SparseHashValue(new BoundedStream(stream, end), XmlConvert.ToInt32(Arg(call, "maxBytesToHash"))));
                    }
                    break;

                case "DeleteFile":
                    string deletePath = MapPath(Folder(call), Arg(call, "path"));
                    if (deletePath == Folder(call))
                        throw new ServiceError("InvalidPath", "The service's folder itself cannot be deleted.");
                    if (Directory.Exists(deletePath))
                        Directory.Delete(deletePath, false);
                    else
                        File.Delete(ExistingFile(call, "path"));
                    Result(writer, operation, null);
                    break;

                case "MoveFile":
                    File.Move(ExistingFile(call, "oldPath"), MapPath(Folder(call), Arg(call, "newPath")));
                    Result(writer, operation, null);
                    break;

                case "CreateDirectory":
                    Directory.CreateDirectory(MapPath(Folder(call), Arg(call, "directory")));
                    Result(writer, operation, null);
                    break;

                case "ProcessLogArchive":
                    ProcessLogArchive(Arg(call, "serverFileName"), Arg(call, "playerPublicId"));
                    Result(writer, operation, null);
                    break;

                default:
                    throw new SoapException("Server did not recognize the value of HTTP Header SOAPAction: " + Namespace + operation + ".",
                        SoapException.ClientFaultCode, string.Empty, null);
            }
        }

        private void CheckCredentials(XmlElement header)
        {
            if (!_Options.SignInRequired)
                return;

            XmlElement credentials = Child(header, "ZalvatroCredentials", Namespace);
            string company = Arg(credentials, "Company");
            string user = string.IsNullOrEmpty(company) ? Arg(credentials, "Username") : company + "\\" + Arg(credentials, "Username");
            if (credentials == null || string.IsNullOrEmpty(user) || !_Options.IsValidSignIn(user, Arg(credentials, "Password")))
                throw new ServiceError(SharedUtils.ErrorCodeAuthentication, "The company, user name or password is not valid.");
        }

        #region Operations

        private void WriteFileList(XmlWriter writer, string folder, string directory, string searchPattern)
        {
            string path = MapPath(folder, directory);
            writer.WriteStartElement("FileListFilteredResponse", Namespace);
            writer.WriteStartElement("FileListFilteredResult", Namespace);
            if (Directory.Exists(path))
            {
                var options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };
                foreach (string entry in Directory.EnumerateFileSystemEntries(path, string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern, options))
                {
                    bool isDirectory = Directory.Exists(entry);
                    writer.WriteStartElement("WebFileInfo", Namespace);
                    writer.WriteElementString("Name", Namespace, Path.GetFileName(entry));
                    writer.WriteElementString("LongName", Namespace, Path.GetRelativePath(folder, entry).Replace('\\', '/'));
                    writer.WriteElementString("LastModifiedTime", Namespace, XmlConvert.ToString(
                        isDirectory ? Directory.GetLastWriteTimeUtc(entry) : File.GetLastWriteTimeUtc(entry), XmlDateTimeSerializationMode.Utc));
                    writer.WriteElementString("IsDirectory", Namespace, XmlConvert.ToString(isDirectory));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Up to bufferSize bytes from offset on; empty past the end. A missing file is told by
        /// fileNotFound, not by a fault.
        /// </summary>
        private void DownloadChunk(XmlWriter writer, XmlElement call)
        {
            string file = MapPath(Folder(call), Arg(call, "fileName"));
            long offset = XmlConvert.ToInt64(Arg(call, "offset"));
            int bufferSize = XmlConvert.ToInt32(Arg(call, "bufferSize"));
            if (offset < 0 || bufferSize < 0)
                throw new ServiceError("InvalidArgument", "The offset and buffer size must not be negative.");

            byte[] chunk = new byte[0];
            bool fileNotFound = !File.Exists(file);
            if (!fileNotFound)
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Position = Math.Min(offset, stream.Length);
                    chunk = new byte[(int)Math.Min(bufferSize, stream.Length - stream.Position)];
                    int read = 0;
                    while (read < chunk.Length)
                        read += stream.Read(chunk, read, chunk.Length - read);
                }
            }
            writer.WriteStartElement("DownloadChunkResponse", Namespace);
            writer.WriteElementString("DownloadChunkResult", Namespace, Convert.ToBase64String(chunk));
            writer.WriteElementString("fileNotFound", Namespace, XmlConvert.ToString(fileNotFound));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the chunk at offset; offset 0 starts the file anew, a later offset must not lie
        /// past its end.
        /// </summary>
        private void AppendChunk(XmlElement call)
        {
            string file = MapPath(Folder(call), Arg(call, "fileName"));
            byte[] buffer = Convert.FromBase64String(Arg(call, "buffer") ?? string.Empty);
            long offset = XmlConvert.ToInt64(Arg(call, "offset"));
            if (buffer.Length > _Options.MaxRequestKb * 1024)
                throw new ServiceError("MaxRequestLengthExceeded", "Maximum request length exceeded.");

            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = new FileStream(file, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                if (offset > stream.Length)
                    throw new ServiceError("InvalidArgument", "The offset lies past the end of the file.");
                stream.Position = offset;
                stream.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Unpacks an uploaded log archive into logs/&lt;player&gt;/&lt;archive name&gt; and removes it.
        /// </summary>
        private void ProcessLogArchive(string serverFileName, string playerPublicId)
        {
            string uploads = Path.Combine(_Options.RootFolder, UploadFolderName);
            string archive = MapPath(uploads, serverFileName);
            string logs = MapPath(Path.Combine(_Options.RootFolder, LogFolderName), playerPublicId);
            if (archive == null || logs == null || !File.Exists(archive))
                throw new ServiceError("FileNotFound", "The log archive " + serverFileName + " was not uploaded.");

            string destination = Path.Combine(logs, Path.GetFileNameWithoutExtension(archive));
            Directory.CreateDirectory(destination);
            new ZipReader(archive, destination).Execute();
            File.Delete(archive);
        }

        #endregion

        #region Paths and arguments

        private string Folder(XmlElement call)
        {
            var choice = (DirectoryChoice)Enum.Parse(typeof(DirectoryChoice), Arg(call, "directoryChoice") ?? string.Empty);
            return choice == DirectoryChoice.Upload ? Path.Combine(_Options.RootFolder, UploadFolderName) : _Options.RootFolder;
        }

        private static string MapPath(string folder, string path)
        {
            string full = ServerOptions.MapPath(folder, path);
            if (full == null)
                throw new ServiceError("InvalidPath", "The path " + path + " lies outside the service's folder.");
            return full;
        }

        private string ExistingFile(XmlElement call, string name)
        {
            string file = MapPath(Folder(call), Arg(call, name));
            if (!File.Exists(file))
                throw new ServiceError("FileNotFound", "The file " + Arg(call, name) + " does not exist.");
            return file;
        }

        private static XmlElement Child(XmlElement parent, string localName, string namespaceUri)
        {
            if (parent == null || localName == null)
                return null;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement element && element.LocalName == localName && element.NamespaceURI == namespaceUri)
                    return element;
            }
            return null;
        }

        /// <summary>A parameter's text; null when the client left it out.</summary>
        private static string Arg(XmlElement parent, string name)
        {
            return Child(parent, name, Namespace)?.InnerText;
        }

        #endregion

        #region Replies

        private static void Result(XmlWriter writer, string operation, string result)
        {
            writer.WriteStartElement(operation + "Response", Namespace);
            if (result != null)
                writer.WriteElementString(operation + "Result", Namespace, result);
            writer.WriteEndElement();
        }

        private static byte[] Envelope(Action<XmlWriter> writeBody)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                    writer.WriteStartElement("soap", "Body", SoapNamespace);
                    writeBody(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                return stream.ToArray();
            }
        }

        private static byte[] Fault(SoapException fault, string code)
        {
            return Envelope(writer =>
            {
                writer.WriteStartElement("soap", "Fault", SoapNamespace);
                writer.WriteElementString("faultcode", string.Empty, "soap:" + code);
                writer.WriteElementString("faultstring", string.Empty, fault.Message);
                fault.Detail?.WriteTo(writer);
                writer.WriteEndElement();
            });
        }

        #endregion
    }
}
