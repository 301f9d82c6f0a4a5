/*
 * Carries an OIDC session's principal and tokens; after construction, only the access token and
 * its expiration can change, through UpdateAccessToken. Name and UserId are read from the
 * principal's email and sub claims on every access.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;

namespace ContentManager.DataModel.Security
{
    public class OidcUser
    {
        /// <summary>
        /// No principal is given, so Name and UserId return null for users built with this
        /// constructor.
        /// </summary>
        public OidcUser(string accessToken, string refreshToken, DateTime accessTokenExpiration) :
            this(null, accessToken, null, refreshToken, accessTokenExpiration, false)
        {
        }

        public OidcUser(IPrincipal principal, string accessToken, string identityToken, string refreshToken,
            DateTime accessTokenExpiration, bool hasIdp)
        {
            Principal = principal;
            AccessToken = accessToken;
            IdentityToken = identityToken;
            RefreshToken = refreshToken;
            AccessTokenExpiration = accessTokenExpiration;
            HasIdp = hasIdp;
        }

        public void UpdateAccessToken(string accessToken, DateTime accessTokenExpiration)
        {
            AccessToken = accessToken;
            AccessTokenExpiration = accessTokenExpiration;
        }

        public IPrincipal Principal { get; }        
        public string AccessToken { get; private set; }
        public string IdentityToken { get; }
        public string RefreshToken { get; }
        public bool HasIdp { get; }
        
        public string Name => GetClaimValue("email");

        public string UserId => GetClaimValue("sub");        
        
        public DateTime AccessTokenExpiration { get; private set; }

        private string GetClaimValue(string claimName)
        {
            // A null principal gives null; a non-null principal that is not a ClaimsPrincipal
            // makes the cast throw InvalidCastException.
            return ((ClaimsPrincipal)Principal)?.FindFirst(claimName)?.Value;
        }
    }
}
