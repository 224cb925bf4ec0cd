using System.IO;
using Microsoft.Identity.Client;

namespace RalraTia.Core.Azure
{
    /// <summary>
    /// Keeps the MSAL user token cache in one file: it is read before each cache access and
    /// written after an access that changed it.
    /// </summary>
    public class MSALTokenCacheHelper
    {
        private static readonly object FileLock = new object();
        public string CacheFilePath { get; }

        public MSALTokenCacheHelper(string cacheFileName)
        {
            CacheFilePath = cacheFileName;
        }

        public void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath) ? File.ReadAllBytes(CacheFilePath) : null);
            }
        }

        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    File.WriteAllBytes(CacheFilePath, args.TokenCache.SerializeMsalV3());
                }
            }
        }
    }
}
