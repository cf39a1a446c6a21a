/*
 * Checks for and installs application updates over HTTP. GetTrack downloads a version JSON
 * document, picks one stream from it and caches the result in Track. UpdateRequired and
 * UpdaterTrack.SuggestedURL then compare a current version string against that track to decide
 * whether to update and whether a patch or a full installer applies. UpdateDALDENO separately
 * fetches a fixed version document, downloads the installer it names to a temporary .exe, launches
 * it, and reports progress through Central.UpdateStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics;
using Msg = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melrivex.Common
{
    public static class UpdaterClient
    {

        public static UpdaterTrack Track { get; set; }


        public static async Task<UpdaterTrack> GetTrack(string versionJsonPath, string stream)
        {
            // Get the contents of the version json
            try
            {
                var client = new HttpClient();
                var httpResponse = await client.GetStringAsync(versionJsonPath);
                // The stream argument selects a top-level key of the JSON. A missing key, a bad
                // response or a network error all land in the catch and leave Track null.
                var jsonResponse = JsonConvert.DeserializeObject<UpdaterTrack>(JToken.Parse(httpResponse)[stream].ToString());
                Track = jsonResponse;
            }
            catch
            {
                Track = null;
            }

            // Return
            return Track;
        }

        public static bool? UpdateRequired(string currVersion, UpdaterTrack track)
        {
            // Return if null
            if (track == null)
                return null;

            // Get verison number
            try
            {
                // Parse versions
                var CurrVersion = Version.Parse(currVersion);
                // Null means unknown: either no track or an unparsable version. For example,
                // current 1.2.0 against 1.3.0 gives true, and 1.3.0 against 1.3.0 gives false.
                var LatestVersion = Version.Parse(track.Version);

                // Return comparison
                if (CurrVersion.CompareTo(LatestVersion) < 0)
                    return true;
                else if (CurrVersion.CompareTo(LatestVersion) >= 0)
                    return false;
            }
            catch
            {
            }

            // Return null if failed to compare
            return null;
        }

        public async static Task<bool> UpdateDALDENO(string extraParams = "")
        {
            // Download track
            Central.UpdateStatus("Downloading GalsaLia Smart Workpapers Excel Addin...");
            var client = new HttpClient();
            string jsonResponse = await client.GetStringAsync("https://downloads.example/files/workpapers-version.json");
            // Failures while fetching or reading this document are not caught here and reach the
            // caller.
            var updaterTrack = JsonConvert.DeserializeObject<DALDENOUpdaterTrack>(JToken.Parse(jsonResponse)["stable"].ToString());

            // Download the exe file from track url
            bool success = true;
            // GetTempFileName creates a file, but only the changed .exe path is written to.
            string downloadLocation = Path.ChangeExtension(Path.GetTempFileName(), "exe");
            using (var fileStream = File.Create(downloadLocation))
            {
                try
                {
                    using (var stream = await client.GetStreamAsync(updaterTrack.url))
                    {
                        stream.CopyTo(fileStream);
                        fileStream.Flush();
                    }
                }
                catch
                {
                    Central.UpdateStatus("Failed to connect to server");
                    success = false;
                }

            }

            // Run the exe and close
            Central.UpdateStatus("Installing GalsaLia Smart Workpapers Excel Addin...");
            // Empty parts are dropped before joining; for example, runParams "/S" with no
            // extraParams gives "/S".
            string allParams = string.Join(" ", new List<string> { updaterTrack.runParams, extraParams }.Where(s => !string.IsNullOrEmpty(s)).ToArray());
            if (success)
            {
                // The installer is started without waiting for it to finish. The three-second
                // delay below happens either way, and the method returns true even when the
                // download failed.
                Process.Start(downloadLocation, allParams);
                Central.UpdateStatus("Completed installation of GalsaLia Smart Workpapers Excel Addin");
            }
            else
                Serilog.Log.Error("Attempted but failed to install GalsaLia Smart Workpapers Excel Addin");
            await Task.Delay(3000);
            return true;
        }
    }

    public class UpdaterTrack
    {
        public string Version { get; set; }
        public string Url { get; set; }
        public string FullInstallUrl { get; set; }
        public string RunParams { get; set; }

        public string SuggestedURL(string currVersion)
        {
            try
            {
                // Parse versions
                var CurrVersion = System.Version.Parse(currVersion);
                var LatestVersion = System.Version.Parse(Version);

                // If up to date, return url (patch update)
                if (CurrVersion.Major >= LatestVersion.Major && CurrVersion.Minor >= LatestVersion.Minor)
                    return Url;
                else
                    return FullInstallUrl;
            }
            catch
            {
                return FullInstallUrl;
            }
        }

    }

    /// <summary>
    /// Shape of the stable entry that UpdateDALDENO deserialises with Json.NET.
    /// </summary>
    class DALDENOUpdaterTrack
    {
        public string version { get; set; }
        public string url { get; set; }
        public string runParams { get; set; }
    }
}
