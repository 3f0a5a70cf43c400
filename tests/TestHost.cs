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
    /// Builds the app's own host for one test. Settings' file goes to a folder of the tests' own.
    /// </summary>
    public static class TestHost
    {
        static TestHost()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lanrerel-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public static IServiceProvider Create()
        {
            Messenger.Reset();
            Settings.Email = null;
            return Program.CreateHostBuilder(new string[0]).Build().Services;
        }

        public static T Get<T>(this IServiceProvider services)
        {
            return services.GetRequiredService<T>();
        }

        public static async Task<bool> WaitUntil(Func<bool> condition, int seconds = 20)
        {
            for (var i = 0; i < seconds * 10 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            return condition();
        }
    }
}
