/*
 * Persists the MSAL token cache in a file under local application data, encrypted with DPAPI for
 * the current Windows user. EnableSerialization hooks two callbacks: the file is read before each
 * cache access and rewritten after any access that changed the cache. It must run before the cache
 * is used, or the file plays no part.
 */
using Microsoft.Identity.Client;

namespace Cyredor.Compute.DesktopUtils;

static class TokenCacheHelper
{
    /// <summary>
    /// Path to the token cache
    /// </summary>
    private static readonly string CacheFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", "msalcache.bin");

    /// <summary>
    /// Serializes file reads and writes within this process.
    /// </summary>
    private static readonly object FileLock = new object();

    private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        lock (FileLock)
        {
            // When no file exists yet, null is passed.
            args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                ? System.Security.Cryptography.ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, System.Security.Cryptography.DataProtectionScope.CurrentUser)
                : null);
        }
    }

    private static void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        // if the access operation resulted in a cache update
        if (args.HasStateChanged)
        {
            lock (FileLock)
            {
                // reflect changes in the persistent store
                File.WriteAllBytes(CacheFilePath,
                    System.Security.Cryptography.ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
            }
        }
    }

    /// <summary>
    /// Enable MSAL caching
    /// </summary>
    internal static void EnableSerialization(ITokenCache tokenCache)
    {
        tokenCache.SetBeforeAccess(BeforeAccessNotification);
        tokenCache.SetAfterAccess(AfterAccessNotification);
    }
}
