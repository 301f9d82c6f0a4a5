using System.Net;

namespace CommonShared
{
    /// <summary>
    /// One extra key/value added to a deployment URL. An encrypted value holds the Crypto text of
    /// the value, made with the deployment password key so the router/server can read it; the
    /// plain text is not kept.
    /// </summary>
    public class ParameterPair
    {
        private const string CensoredValue = "****";

        public string Key = string.Empty;
        public string Value = string.Empty;
        public bool EncryptedValue;

        public ParameterPair() { }

        public ParameterPair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Replaces Value with its encrypted form and marks the pair as encrypted.
        /// </summary>
        public void EncryptValue()
        {
            Value = Crypto.Encrypt(Value ?? string.Empty, DeploymentDataConfig._susageP);
            EncryptedValue = true;
        }

        public bool IsPairValidForUrl()
        {
            return !string.IsNullOrEmpty(Key) && Value != null;
        }

        /// <summary>
        /// The pair as a URL query part, "&amp;key=value". When censoring, an encrypted value is
        /// shown as asterisks.
        /// </summary>
        public string UrlString(bool censor)
        {
            string value = (censor && EncryptedValue) ? CensoredValue : WebUtility.UrlEncode(Value);
            return "&" + WebUtility.UrlEncode(Key) + "=" + value;
        }

        public override string ToString()
        {
            return Key + " = " + (EncryptedValue ? CensoredValue : Value);
        }
    }
}
