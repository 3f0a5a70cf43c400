/*
 * Create resets shared static state before building each host: the default messenger,
 * Settings.Email and the settings file. Without this, one test would carry over into the next. The
 * assembly attribute runs tests one at a time, since this state and the environment variables
 * belong to the whole process.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LanreRel.Main;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanreRel.Tests
{
    /// <summary>
    /// Builds the app's own host for one test. Settings' file goes to a folder of the tests' own,
    /// and the browser stand-in in stubs/ comes first on PATH.
    /// </summary>
    public static class TestHost
    {
        private static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "lanrerel-tests-" + Environment.ProcessId);

        public static readonly string SettingsFile = Path.Combine(ConfigFolder, "LanreRel", "settings.json");

        static TestHost()
        {
            // On Linux, .NET takes SpecialFolder.ApplicationData from XDG_CONFIG_HOME. This must
            // be set before Settings is first used, because Settings fixes its path during static
            // initialization.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigFolder);
            // Goes four folders up from the output folder. For example, /repo/tests/bin/Debug/tfm/
            // resolves to /repo/stubs.
            var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public static IServiceProvider Create()
        {
            Messenger.Reset();
            Settings.Email = null;
            if (File.Exists(SettingsFile))
            {
                File.Delete(SettingsFile);
            }
            return Program.CreateHostBuilder(new string[0]).Build().Services;
        }

        public static T Get<T>(this IServiceProvider services)
        {
            return services.GetRequiredService<T>();
        }

        public static async Task<bool> WaitUntil(Func<bool> condition, int seconds = 20)
        {
            // Checks every 100 ms, up to seconds × 10 times; the default of 20 gives about 200
            // checks over 20 s. The final check after the loop decides the result.
            for (var i = 0; i < seconds * 10 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            return condition();
        }
    }
}
