using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LanreRel.Main.Resources;
using LanreRelClient.Common.GrpcContracts;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace LanreRel.Tests
{
    /// <summary>
    /// Runs each test against its own Earn service stand-in, through the app's own host.
    /// </summary>
    public abstract class StandInTest : IAsyncLifetime
    {
        private WebApplication _standIn;

        protected IServiceProvider Services { get; private set; }

        protected IIncomeClient Client => Services.Get<IIncomeClient>();

        protected string BrowserLog { get; } = Path.GetTempFileName();

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("BROWSER_LOG", BrowserLog);
            await StartStandIn();
            Services = TestHost.Create();
        }

        public Task DisposeAsync()
        {
            return StopStandIn();
        }

        protected async Task StartStandIn(params string[] args)
        {
            _standIn = EarnStandIn.Program.Build(args);
            await _standIn.StartAsync();
        }

        protected async Task StopStandIn()
        {
            await _standIn.StopAsync();
            await _standIn.DisposeAsync();
        }

        protected async Task<string> LoginUrl()
        {
            var deviceId = (await Client.GetStatus()).DeviceInfo.Id;
            return string.Format(UrlResource.LoginUrl, Convert.ToBase64String(Encoding.UTF8.GetBytes(deviceId)));
        }

        /// <summary>
        /// Signs in as the browser would, linking this device.
        /// </summary>
        protected async Task LinkDevice()
        {
            using (var http = new HttpClient())
            {
                (await http.GetAsync(await LoginUrl())).EnsureSuccessStatusCode();
            }
        }

        protected Task<bool> BrowserOpened(string address)
        {
            // The log is read again on every poll. A match needs one whole line equal to the
            // address.
            return TestHost.WaitUntil(() => File.ReadAllLines(BrowserLog).Contains(address));
        }
    }
}
