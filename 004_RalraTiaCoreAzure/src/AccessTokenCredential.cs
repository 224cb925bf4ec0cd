/*
 * Supplies bearer tokens to Azure SDK clients by signing a user in through MSAL. GetTokenAsync
 * first looks in an in-memory dictionary keyed by the scope's host, and on a miss GenerateToken
 * builds the public client application once, tries a silent sign-in for the first cached account
 * and falls back to an interactive sign-in. The token, the user name and the user ID are then kept
 * on the instance, so one credential object serves repeated requests for the same host until that
 * token expires. TenantId, ClientId, TokenCacheFileName and RedirectUri must be set before the
 * first token request, because the app and the cache helper are built from them only once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using RalraTia.Logging;

namespace RalraTia.Core.Azure
{
    /// <summary>
    /// This class provides a generic authorization module for the Azure 
    /// command line.  After a device completes the authentication, the 
    /// credentials are then cached and store a specific file for the user.
    /// </summary>
    public class AccessTokenCredential : TokenCredential
    {
        /// <summary>
        /// Built on the first GenerateToken call and reused afterwards, so later changes to
        /// TenantId, ClientId, RedirectUri or AADInstance have no effect once it exists.
        /// </summary>
        IPublicClientApplication app;
        MSALTokenCacheHelper cacheHelper;
        /// <summary>
        /// The name of the tenant to authenticate with.
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// The client ID of the authentication application.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// The filename that stores the token credentials.
        /// </summary>
        public string TokenCacheFileName { get; set; }
        public string RedirectUri { get; set; }

        public string AADInstance { get; set; } = "https://login.microsoftonline.com/{0}/v2.0";
        /// <summary>
        /// Set to true every time GenerateToken finishes and never set back to false.
        /// </summary>
        public bool Authenticated { get; private set; } = false;
        public string UserName { get; private set; }
        public string UserID { get; private set; }
        public AccessTokenCredential() { }

        private ILogger _logger;

        /// <summary>
        /// Created on first access from MyLoggerFactory.LogFactory, with the runtime type's full
        /// name as the category.
        /// </summary>
        public ILogger Logger { get
            {
                if (_logger== null)
                {
                    _logger = MyLoggerFactory.LogFactory.CreateLogger(GetType().ToString());
                }
                return _logger;
            } }

        private Dictionary<string, AccessToken> results = new Dictionary<string, AccessToken>();
        public  override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // Blocks on the async path through .Result, so a failure reaches the caller wrapped in
            // an AggregateException.
            return GetTokenAsync(requestContext, cancellationToken).Result;
        }
        public override async ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // Only a single scope per request is handled; a request with two or more scopes
            // throws.
            if (requestContext.Scopes.Count() > 1)
            {
                throw new Exception($"Detected {requestContext.Scopes.Count()} scopes in the GetToken.   Not sure how to handle");
            }
            var scope = requestContext.Scopes.FirstOrDefault();
            // IsTokenValid also removes an expired entry, so a stale token is never returned from
            // here.
            if (IsTokenValid(scope))
            {
                return results[GetDomainName(scope)];
            }
            // GenerateToken stores its token under the same host key, which is read back on the
            // next line.
            await GenerateToken(scope);
            return results[GetDomainName(scope)];
        }
        /// <summary>
        /// The default scope "User.Read" is not an absolute URI, so its cache key is the string
        /// itself.
        /// </summary>
        public async Task GenerateToken(string scope = "User.Read")
        {
            if (app == null)
            {
                // Initialize the MSAL library by building a public client application
                string authority = String.Format(CultureInfo.InvariantCulture, AADInstance, TenantId);
                // With no RedirectUri, MSAL's default redirect URI is used; otherwise the given
                // URI is used. Both branches validate the authority.
                if (string.IsNullOrEmpty(RedirectUri))
                {
                    app = PublicClientApplicationBuilder
                                       .Create(ClientId)
                                       .WithAuthority(authority, true)
                                       .WithDefaultRedirectUri()
                                       .Build();
                }
                else
                {
                    app = PublicClientApplicationBuilder
                                       .Create(ClientId)
                                       .WithAuthority(authority, true)
                                       .WithRedirectUri(RedirectUri)
                                       .Build();
                }
                
            }
            // Set up the token caching
            if (cacheHelper==null)
            {
                // Created once, after app exists, because EnableSerialization needs
                // app.UserTokenCache; it is attached before the account lookup below runs.
                cacheHelper = new RalraTia.Core.Azure.MSALTokenCacheHelper(TokenCacheFileName);
                cacheHelper.EnableSerialization(app.UserTokenCache);
            }
            // Cache the user already logged in
            Logger.LogDebug("Beginning AccessTokenCredential.GetAccountAsync");
            var accounts = await app.GetAccountsAsync();
            // Only the first cached account is tried. When there is none, the account is null,
            // MSAL raises MsalUiRequiredException and control goes to the interactive sign-in.
            var account = accounts.FirstOrDefault();
            Logger.LogDebug($"Finished GetAccountAsync for account {account?.Username}");
            // Add string for each scope
            string[] _scope = { scope };
            AuthenticationResult result = null;
            try
            {
                Logger.LogDebug("Starting AccessTokenCredential.AcquireTokenSilent");
                result = await app.AcquireTokenSilent(_scope, account).ExecuteAsync();
                Logger.LogDebug($"Completed AccessTokenCredential.AcquireTokenSilent");
            }
            catch (MsalUiRequiredException)
            {
                Logger.LogDebug("Starting AccessTokenCredential.AcquireTokenInteractive");
                // Exceptions from the interactive sign-in are not caught by the sibling catch
                // below, so they reach the caller.
                result = await app.AcquireTokenInteractive(_scope).ExecuteAsync();
                Logger.LogDebug($"completed AccessTokenCredential.AcquireTokenInteractive");
            }
            catch (Exception ex)
            {
                // Any other failure of the silent call is logged and reaches the caller.
                Logger.LogError(ex, "GenerateToken() - Error acquiring token");
                throw;
            }
            // Store the account details and the token.
            if (result.Account != null)
            {
                UserID = result.UniqueId;
                UserName = result.Account.Username;
            }
            Authenticated = true;
            // Wraps MSAL's access token string and its ExpiresOn value in the Azure.Core token
            // type.
            AccessToken token = new AccessToken(result.AccessToken, result.ExpiresOn);
            Logger.LogDebug("New Token received {0} expires on {1}", PrintScopes(result.Scopes), result.ExpiresOn);
            // Replaces any earlier token stored for the same host.
            results[GetDomainName(scope)] = token;
            
        }

        /// <summary>
        /// Joins the scopes with ";" between them: ["a","b","c"] gives "a;b;c", and an empty
        /// sequence gives "".
        /// </summary>
        private string PrintScopes(IEnumerable<string> scopes)
        {
            var result = string.Empty;
            bool first = true;
            string sep = string.Empty;
            foreach (var scope in scopes)
            {
                 result += sep+scope;
                if (first)
                {
                    sep = ";";
                    first = false;
                }
            }
            return result;
        }

        public string GetDomainName(string scope)
        {
            try
            {
                Uri  uri= new Uri(scope);
                return uri.Host;
            }
            catch
            {
                return scope;
            }
        }
        private bool IsTokenValid(string scope)
        {
            var domain = GetDomainName(scope);
            if (results.ContainsKey(domain))
            {
                // A token is reused right up to its ExpiresOn time; no safety margin is
                // subtracted.
                if (results[domain].ExpiresOn <= DateTime.UtcNow)
                {
                    results.Remove(domain);
                    return false;
                }
                else
                    return true;
            }
            else
            {
                return false;
            }
            
        }
    }
}
