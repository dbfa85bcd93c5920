// Stand-in for the legacy MSAL 2.x API (Microsoft.Identity.Client 2.x, not served): sign-in succeeds at once and the
// account and its token are kept in the TokenCache, which the caller persists through the before/after notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        string Username { get; }
    }

    internal class Account : IAccount
    {
        public string Id { get; set; }
        public string Username { get; set; }
    }

    internal class CacheEntry
    {
        public string ClientId { get; set; }
        public string AccountId { get; set; }
        public string Username { get; set; }
        public string AccessToken { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(CacheEntry entry) { AccessToken = entry.AccessToken; }
        public string AccessToken { get; }
    }

    public class MsalUiRequiredException(string errorCode, string errorMessage) : Exception(errorMessage)
    {
        public string ErrorCode { get; } = errorCode;
    }

    public class TokenCacheNotificationArgs
    {
        public TokenCache TokenCache { get; internal set; }
        public bool HasStateChanged { get; internal set; }
    }

    public class TokenCache
    {
        public delegate void TokenCacheNotification(TokenCacheNotificationArgs args);

        private TokenCacheNotification beforeAccess, afterAccess;
        private List<CacheEntry> entries = new List<CacheEntry>();

        public void SetBeforeAccess(TokenCacheNotification beforeAccess) => this.beforeAccess = beforeAccess;

        public void SetAfterAccess(TokenCacheNotification afterAccess) => this.afterAccess = afterAccess;

        public byte[] Serialize() => Encoding.UTF8.GetBytes(new JObject { ["StandInTokens"] = JArray.FromObject(entries) }.ToString());

        /// <summary>Null or empty state (no file yet) empties the cache; state without stand-in tokens counts as empty.</summary>
        public void Deserialize(byte[] msalState)
        {
            entries = msalState == null || msalState.Length == 0 ? new List<CacheEntry>()
                : JObject.Parse(Encoding.UTF8.GetString(msalState))["StandInTokens"]?.ToObject<List<CacheEntry>>() ?? new List<CacheEntry>();
        }

        /// <summary>Runs one operation between the before/after notifications, as MSAL does; the operation tells whether it changed the cache.</summary>
        internal T Access<T>(Func<List<CacheEntry>, (T result, bool changed)> operation)
        {
            lock (this)
            {
                beforeAccess?.Invoke(new TokenCacheNotificationArgs { TokenCache = this });
                var (result, changed) = operation(entries);
                afterAccess?.Invoke(new TokenCacheNotificationArgs { TokenCache = this, HasStateChanged = changed });
                return result;
            }
        }
    }

    /// <summary>The authority is not contacted; accounts and tokens are kept per client id in the cache.</summary>
    public class PublicClientApplication(string clientId, string authority, TokenCache userTokenCache)
    {
        public PublicClientApplication(string clientId, string authority) : this(clientId, authority, new TokenCache()) { }

        public string ClientId { get; } = clientId;
        public string Authority { get; } = authority;
        private TokenCache UserTokenCache { get; } = userTokenCache;

        public Task<IEnumerable<IAccount>> GetAccountsAsync() => Task.FromResult(UserTokenCache.Access(e =>
            (e.Where(x => x.ClientId == ClientId).Select(x => (IAccount)new Account { Id = x.AccountId, Username = x.Username }).ToList().AsEnumerable(), false)));

        /// <summary>The cached token of the account; an expired one is renewed, as MSAL does with the cached refresh token.</summary>
        public Task<AuthenticationResult> AcquireTokenSilentAsync(IEnumerable<string> scopes, IAccount account)
        {
            if (account == null)
                throw new MsalUiRequiredException("user_null", "No account or login hint was passed to the AcquireTokenSilent call.");
            var entry = UserTokenCache.Access(e =>
            {
                var found = e.FirstOrDefault(x => x.ClientId == ClientId && x.AccountId == (account as Account)?.Id);
                var renew = found != null && found.ExpiresOn <= DateTimeOffset.UtcNow;
                return (renew ? Issue(found) : found, renew);
            });
            if (entry == null)
                throw new MsalUiRequiredException("failed_to_acquire_token_silently", "No token was found in the cache for this account.");
            return Task.FromResult(new AuthenticationResult(entry));
        }

        /// <summary>The interactive sign-in succeeds at once for the given account, or a new one for the local user.</summary>
        public Task<AuthenticationResult> AcquireTokenAsync(IEnumerable<string> scopes, IAccount account) => Task.FromResult(new AuthenticationResult(UserTokenCache.Access(e =>
        {
            var entry = new CacheEntry
            {
                ClientId = ClientId,
                AccountId = (account as Account)?.Id ?? Guid.NewGuid().ToString(),
                Username = account?.Username ?? System.Environment.UserName + "@localhost"
            };
            e.RemoveAll(x => x.ClientId == ClientId && x.AccountId == entry.AccountId);
            e.Add(Issue(entry));
            return (entry, true);
        })));

        public Task RemoveAsync(IAccount account)
        {
            UserTokenCache.Access(e => (0, e.RemoveAll(x => x.ClientId == ClientId && x.AccountId == (account as Account)?.Id) > 0));
            return Task.CompletedTask;
        }

        private static CacheEntry Issue(CacheEntry entry)
        {
            entry.AccessToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            entry.ExpiresOn = DateTimeOffset.UtcNow.AddHours(1);
            return entry;
        }
    }
}
