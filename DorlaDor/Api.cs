/*
 * Checks a remote version file against the running build and, when needed, fetches the installer
 * and writes it to disk; GetInstaller returns the unread response, which the caller hands to
 * DownloadInstaller with a folder and a path.
 */
using System;
using System.Net.Http.Headers;
using System.Windows;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;

namespace DorlaDor
{
    class Api
    {
        internal async static Task<bool> CompareVersions(Version currentVersion)
        {
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("User-Agent", "cyredor-compute"));
            HttpResponseMessage response = await client.GetAsync(Globals.VersionTxtEndpoint);
            string versioneString = await response.Content.ReadAsStringAsync();
            Version versione = new Version(versioneString);
            Version versioneBuild = new Version($"{versione.Major}.{versione.Minor}.{versione.Build}");
            return currentVersion.CompareTo(versioneBuild) >= 0;
        }

        /// <summary>
        /// SendAsync buffers the whole body by default, so the response stays readable after this
        /// client is disposed.
        /// </summary>
        internal static async Task<HttpResponseMessage> GetInstaller()
        {
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("User-Agent", "cyredor-compute"));
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, Globals.InstallerEndpoint);
            return await client.SendAsync(message);
        }

        /// <summary>
        /// A non-success status throws in EnsureSuccessStatusCode; every failure is printed and
        /// yields null, otherwise path is returned. File.Create overwrites any earlier file at
        /// path.
        /// </summary>
        internal static async Task<string> DownloadInstaller(HttpResponseMessage response, string folder, string path)
        {
            try
            {
                Directory.CreateDirectory(folder);

                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    using Stream stream = await response.Content.ReadAsStreamAsync();
                    using FileStream fileStream = File.Create(path);
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(fileStream);
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception e)
            {
                Console.Write("Release download failed: " + e.Message);
                return null;
            }
            return path;
        }

    }
}
