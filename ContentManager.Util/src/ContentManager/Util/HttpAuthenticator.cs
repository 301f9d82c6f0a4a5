/*
 * Checks HTTP Basic credentials and builds Basic header values. TryBasic takes the Authorization
 * value, TryParseAuthHeader decodes it into a name and password, and TryBasicInternal passes them
 * to BasicReceived subscribers, who set Authenticated and Token on the shared BasicArgs. When no
 * subscriber accepts, a WWW-Authenticate challenge naming the realm is added to the outgoing
 * headers.
 */
using System;
using System.Net;
using System.Text;

namespace ContentManager.Util
{
    public class HttpAuthenticator
    {
        private const string BasicPrefix = "Basic ";

        public bool TryBasic(WebHeaderCollection inHeaders, WebHeaderCollection outHeaders, string realm, out object token)
        {
            return TryBasic(inHeaders[HttpRequestHeader.Authorization], outHeaders, realm, out token);
        }

        public bool TryBasic(string authHeader, WebHeaderCollection outHeaders, string realm, out object token)
        {
            bool authenticated = TryBasicInternal(authHeader, out token);

            // This also runs for a missing or malformed header, because a parse failure returns
            // false before any handler is called.
            if (!authenticated)
                outHeaders.Add("WWW-Authenticate", "Basic realm=\"" + realm + "\"");

            return authenticated;
        }

        private bool TryBasicInternal(string authHeader, out object token)
        {
            token = null;
            string userName;
            string password;

            if (!TryParseAuthHeader(authHeader, out userName, out password))
                return false;

            var args = new BasicArgs(userName, password);
            OnBasicReceived(args);

            // A handler's Token is kept only on success, so a token set while rejecting never
            // reaches the caller.
            if (args.Authenticated)
                token = args.Token;

            return args.Authenticated;
        }

        public static bool TryParseAuthHeader(string authHeader, out string userName, out string password)
        {
            userName = password = null;

            if (string.IsNullOrEmpty(authHeader))
                return false;

            // The prefix is optional, so a bare Base64 value is decoded as well.
            if (authHeader.StartsWith(BasicPrefix, StringComparison.OrdinalIgnoreCase))
                authHeader = authHeader.Substring(BasicPrefix.Length);

            byte[] decoded;

            try
            {
                decoded = Convert.FromBase64String(authHeader);
            }
            catch (FormatException)
            {
                return false;
            }

            // The limit of two splits only at the first colon: "a:b:c" gives user "a" and password
            // "b:c", while text with no colon yields one part and fails.
            var parts = Encoding.UTF8.GetString(decoded).Split(new[] { ':' }, 2);

            if (parts.Length != 2)
                return false;

            userName = parts[0];
            password = parts[1];
            return true;
        }

        public static string CreateAuthHeader(string userName, string password)
        {
            return BasicPrefix + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        public event EventHandler<BasicArgs> BasicReceived;

        protected virtual void OnBasicReceived(BasicArgs e)
        {
            // The local copy keeps a handler removed after the null check from causing a null
            // call.
            var handler = BasicReceived;

            if (handler != null)
                handler(this, e);
        }

        public class BasicArgs : EventArgs
        {
            public readonly string UserName;
            public readonly string Password;

            public BasicArgs(string userName, string password)
            {
                UserName = userName;
                Password = password;
                Authenticated = false;
            }

            public bool Authenticated { get; set; }

            public object Token { get; set; }
        }
    }
}
