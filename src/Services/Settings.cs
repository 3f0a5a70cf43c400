/*
 * Holds the saved email and password as static properties. The static constructor reads them from
 * a JSON object in the application-data folder when that file exists. SaveSettings writes both
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace LanreRel.Main
{
    /// <summary>
    /// The saved login: a JSON file in the user's application-data folder, loaded on first use.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// SpecialFolderOption.Create makes the application-data folder if it is missing. The
        /// LanreRel subfolder is left to SaveSettings.
        /// </summary>
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "LanreRel", "settings.json");

        static Settings()
        {
            if (File.Exists(FilePath))
            {
                var saved = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
                Email = saved.GetValueOrDefault(nameof(Email));
                Password = saved.GetValueOrDefault(nameof(Password));
            }
        }

        public static string Email { get; set; }

        public static string Password { get; set; }

        public static void SaveSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // The anonymous object serializes with the keys Email and Password, which are the
            // names the static constructor looks up.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new { Email, Password }));
        }
    }
}
