using System.Security.Cryptography;
using Microsoft.Identity.Client;

namespace Cyredor.Compute.Connect;

/// <summary>
/// Saves the MSAL token cache to a file encrypted with DPAPI per user, so only the same Windows
/// user can decrypt it.
/// </summary>
internal static class TokenCacheHelper
{
    /// <summary>
    ///     File lock object to ensure thread safety when reading/writing token cache.
    /// </summary>
    private static readonly object FileLock = new object();

    /// <summary>
    ///     Called before any cache access. Deserializes the cache with protected token cache (DPAPI
    ///     encryption).
    /// </summary>
    /// <param name="args"></param>
    private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        // The lock covers threads in this process only, not other processes sharing the file.
        lock (FileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Config.TokenCachePath)!);

            // With no file, null is passed, so the in-memory cache is kept. A file encrypted by
            // another user makes Unprotect throw.
            args.TokenCache.DeserializeMsalV3(
                File.Exists(Config.TokenCachePath)
                    ? ProtectedData.Unprotect(
                            File.ReadAllBytes(Config.TokenCachePath),
                            null,
                            DataProtectionScope.CurrentUser
                        )
                    : null,
                shouldClearExistingCache: false
            );
        }
    }

    /// <summary>
    ///     Called after any cache access. Saves the cache with protected token cache (DPAPI
    ///     encryption).
    /// </summary>
    /// <param name="args"></param>
    private static void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        // if the access operation resulted in a change to the cache
        if (args.HasStateChanged)
        {
            // The file is written only when MSAL reports a change, which avoids rewriting it on
            // every read.
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Config.TokenCachePath)!);

                // reflect changes in the persistent store
                File.WriteAllBytes(
                    Config.TokenCachePath,
                    ProtectedData.Protect(
                        args.TokenCache.SerializeMsalV3(),
                        null,
                        DataProtectionScope.CurrentUser
                    )
                );
            }
        }
    }

    /// <summary>
    /// Must be called on the token cache before the first token request, or tokens will not
    /// persist.
    /// </summary>
    internal static void EnableSerialization(ITokenCache tokenCache)
    {
        tokenCache.SetBeforeAccess(BeforeAccessNotification);
        tokenCache.SetAfterAccess(AfterAccessNotification);
    }
}
