using System;
using System.IO;
using Microsoft.Identity.Client;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// Helper class to serialize the User Token cache to a file.
    /// For production applications, please use the recommended pattern as documented on
    /// https://aka.ms/msal-net-cache-serialization.
    /// </summary>
    static class TokenCacheHelper
    {
        /// <summary>
        /// Static state: the first non-empty path is kept, and later calls with a path replace it
        /// for the single shared cache.
        /// </summary>
        static string cacheFilePath = null;
        static TokenCache usertokenCache = null;

        // This object is used for locking here while doing only file read/write operation. Otherwise
        // you should use concurrent access techniques to access the file. This code is to keep a
        // small code sample easy to follow.
        private static readonly object FileLock = new object();

        public static TokenCache GetUserCache(string cacheFile=null)
        {
            if (String.IsNullOrEmpty(cacheFile))
            {
                if (String.IsNullOrEmpty(cacheFilePath))
                    throw new ArgumentNullException("cacheFile must be defined on first use");
            }
            else
                cacheFilePath = cacheFile;
                                        
            // Only one TokenCache is ever made; its notifications read cacheFilePath at call time,
            // so changing the path redirects the same cache.
            if (usertokenCache == null)
            {
                // Let's create the cache
                usertokenCache = new TokenCache();

                usertokenCache.SetBeforeAccess(BeforeAccessNotification);
                usertokenCache.SetAfterAccess(AfterAccessNotification);
            }
            return usertokenCache;
        }

        // Triggered right before MSAL needs to access the cache.
        // Reload the cache from the persistent store in case it changed since the last access.
        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // A missing file deserializes null, leaving the cache empty instead of failing.
                args.TokenCache.Deserialize(File.Exists(cacheFilePath)
                    ? File.ReadAllBytes(cacheFilePath)
                    : null);
            }
        }

        // Triggered right after MSAL accessed the cache.
        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // No cache changed..
            if (!args.HasStateChanged)
                return;

            // A bare file name is taken from the current folder, as the read above takes it.
            string cacheDir = Path.GetDirectoryName(Path.GetFullPath(cacheFilePath));
            if (String.IsNullOrEmpty(cacheDir))
                return;

            lock (FileLock)
            {
                // Create the directory if it does not exist
                if (!Directory.Exists(cacheDir))
                {
                    Directory.CreateDirectory(cacheDir);
                }

                File.WriteAllBytes(cacheFilePath, args.TokenCache.Serialize());
            }
        }
    }
}
