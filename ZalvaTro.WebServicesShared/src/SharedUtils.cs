/*
 * Static helpers shared by clients and services. They hash streams into dash-separated hex, build
 * and unpack SOAP faults that carry an error code and message in a namespaced detail block, join a
 * base URL with a service name, and name and parse uploaded log zips by player and UTC time.
 * NewCustomError and CheckForCustomError must agree on element names and namespace, so both change
 * together. GenerateLogUploadServerFilename and TryParseDateTimeFromLogFileName likewise share the
 * date, time and separator constants.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using ContentManager.Util;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.ServiceModel;
using System.ServiceModel.Security;


namespace ZalvaTro.WebServicesShared
{
	public static class SharedUtils
	{
		private const string LogDateFormat = "yyyy-MM-dd";
		/// <summary>
		/// Hyphens instead of colons keep the time valid in a file name; ff adds hundredths of a
		/// second.
		/// </summary>
		private const string LogTimeFormat = "HH-mm-ss.ff";
		/// <summary>
		/// TryParseDateTimeFromLogFileName splits on this two-character separator to find the date
		/// and time fields.
		/// </summary>
		private const string LogFileNameFieldSeparator = "--";

		public static readonly string LoginUniqueInstallGuidKey = "uniqueInstallGuid";
		public static readonly string LoginUsernameKey = "username";
		public static readonly string LoginPasswordKey = "password";
		public static readonly string LoginCompanyKey = "company";

		public static readonly string ErrorDetailNamespaceUri = "http://signage.example/";
		public static readonly string ErrorCodeNodeName = "ErrorCode";
		public static readonly string ErrorCodeAuthentication = "Authentication";
		public static readonly string ErrorMessageNodeName = "ErrorMessage";
		/// <summary>
		/// Hashes through CryptNew and formats the bytes, so bytes 0x0A and 0xFF become "0A-FF".
		/// </summary>
		public static string HashValue(Stream stream)
		{
			return FormatHash(CryptNew.HashValue(stream));
		}

		/// <summary>
		/// Detects, by the start of the exception message, the SOAP fault raised when the server
		/// has no method for the requested SOAPAction.
		/// </summary>
		public static Boolean IsWebMethodNotFoundError(Exception ex)
		{
			return ex is SoapException && ex.Message != null && ex.Message.StartsWith("Server did not recognize the value of HTTP Header SOAPAction");
		}

		/// <summary>
		/// Passes maxBytesToHash and a null last argument to CryptNew.SparseHashValue, then formats
		/// the result as HashValue does.
		/// </summary>
		public static string SparseHashValue(Stream stream, Int64 maxBytesToHash)
		{
			return FormatHash(CryptNew.SparseHashValue(stream, maxBytesToHash, null));
		}

		private static string FormatHash(byte[] hash)
		{
			// Bit.Converter.ToString uses a dash charater as a separator between hex bytes. There is no option offered to modify this.
			return BitConverter.ToString(hash);
		}

		public static SoapException NewCustomError(String message, String errorCode)
		{
			XmlDocument detailXmlDoc = new XmlDocument();

			// The root must be the standard SOAP detail element so that SoapException carries it
			// as the fault's detail.
			XmlNode root = detailXmlDoc.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);

			// Add error code element
			XmlNode errorCodeElement = detailXmlDoc.CreateElement(ErrorCodeNodeName, ErrorDetailNamespaceUri);
			errorCodeElement.InnerText = errorCode;
			root.AppendChild(errorCodeElement);

			// Add error message element
			XmlNode errorMessageElement = detailXmlDoc.CreateElement(ErrorMessageNodeName, ErrorDetailNamespaceUri);
			errorMessageElement.InnerText = message;
			root.AppendChild(errorMessageElement);

			// ClientFaultCode marks the fault as caused by the request; the empty string leaves
			// the fault actor unset.
			return new SoapException(message, SoapException.ClientFaultCode, string.Empty, root);
		}

		/// <summary>
		/// Returns null unless Error is a SoapException whose detail holds an ErrorCode element in
		/// the shared namespace. An "Authentication" code, compared ignoring case, yields an
		/// AuthenticationException, and any other code yields a ZalvatroServicesException. A
		/// missing message element gives a null message.
		/// </summary>
		public static ZalvatroServicesException CheckForCustomError(this AsyncCompletedEventArgs e)
		{
			SoapException soapEx = e.Error as SoapException;

			if (soapEx != null && soapEx.Detail != null)
			{
				XmlNamespaceManager xnm = new XmlNamespaceManager(soapEx.Detail.OwnerDocument.NameTable);
				// The prefix is local to these lookups; only the namespace URI has to match what
				// NewCustomError wrote.
				xnm.AddNamespace("zalvatro", ErrorDetailNamespaceUri);

				XmlNode errorCode = soapEx.Detail.SelectSingleNode("zalvatro:" + ErrorCodeNodeName, xnm);
				if (errorCode == null)
				{
					return null;
				}

				String errorCodeValue = errorCode.InnerText;

				XmlNode errorMessage = soapEx.Detail.SelectSingleNode("zalvatro:" + ErrorMessageNodeName, xnm);
				String errorMessageValue = errorMessage != null ? errorMessage.InnerText : null;
				if (String.Equals(errorCodeValue, ErrorCodeAuthentication, StringComparison.CurrentCultureIgnoreCase))
				{
					return new AuthenticationException(errorCodeValue, errorMessageValue);
				}

				return new ZalvatroServicesException(errorCodeValue, errorMessageValue);
			}
			return null;
		}

		/// <summary>
		/// Appends serviceName unless the URL already ends in "/" plus that name, adding a slash
		/// only when needed. With "Player", "base/api" becomes "base/api/Player", while
		/// "base/api/Player" comes back unchanged.
		/// </summary>
		public static string RemoteAddress(string baseZalvatroServicesUrl, string serviceName)
		{
			var serviceUrl = baseZalvatroServicesUrl;
			if (!serviceUrl.EndsWith("/" + serviceName))
			{
				if (!serviceUrl.EndsWith("/"))
				{
					serviceUrl += "/";
				}
				serviceUrl += serviceName;
			}
			return serviceUrl;
		}


		/// <summary>
		/// For player "p1" at 14:05:09.37 UTC, this yields
		/// "p1--&lt;yyyy-MM-dd&gt;--14-05-09.37.zip".
		/// </summary>
		public static string GenerateLogUploadServerFilename(string playerName)
		{
			var serverDateString = DateTime.UtcNow.ToString(LogDateFormat + LogFileNameFieldSeparator + LogTimeFormat);
			return playerName + LogFileNameFieldSeparator + serverDateString + ".zip";
		}

		public static bool TryParseDateTimeFromLogFileName(string path, out DateTime parsedDateTime)
		{
			bool ret = false;
			parsedDateTime = DateTime.MinValue;

			// Splits into at most three parts: name, date, and the rest as time. If the player
			// name itself contains "--", the fields shift and parsing returns false.
			string[] parts = Path.GetFileNameWithoutExtension(path).Split(new string[]{LogFileNameFieldSeparator}, 3, StringSplitOptions.None);
			if (parts.Length == 3)
			{
				string datePart = parts[1];
				string timePart = parts[2];
				// Date and time are concatenated and parsed against the concatenated formats, with
				// no separator between them.
				ret = DateTime.TryParseExact(datePart + timePart, LogDateFormat + LogTimeFormat, 
					System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out parsedDateTime);

				if (ret)
				{
					// AssumeUniversal reads the text as UTC but returns local time, so the value
					// is converted back to UTC here.
					parsedDateTime = parsedDateTime.ToUniversalTime();
				}
			}
			return ret;
		}
	}
}
