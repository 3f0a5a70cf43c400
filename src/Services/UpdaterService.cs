using System;
using System.Net.Http;
using System.Text.Json;
using LanreRel.Main.Models;
using LanreRel.Main.Resources;

namespace LanreRel.Main
{
    /// <summary>
    /// Reads the update feed once, when created, and tells whether it offers a newer version.
    /// </summary>
    public class UpdaterService
    {
        public UpdaterService()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var feed = JsonSerializer.Deserialize<VersionUpdater>(
                        client.GetStringAsync(UrlResource.UpdaterMessage).GetAwaiter().GetResult(),
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    InstallerDownloadUrl = feed.Win;
                    IsNewVersion = Version.Parse(feed.Version) > typeof(UpdaterService).Assembly.GetName().Version;
                }
            }
            catch (Exception)
            {
                // A feed that can't be read offers no update.
                IsNewVersion = false;
            }
        }

        public bool IsNewVersion { get; }

        public string InstallerDownloadUrl { get; }
    }
}
