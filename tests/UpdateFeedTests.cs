using System.Threading.Tasks;
using LanreRel.Main;
using LanreRel.Main.ViewModels;
using Xunit;

namespace LanreRel.Tests
{
    public class UpdateFeedTests : StandInTest
    {
        [Fact]
        public async Task OnlyNewerFeedVersionOffersUpdate()
        {
            await StopStandIn();
            await StartStandIn("--Version=9.9.9", "--Win=http://localhost:5080/setup-9.9.9.exe");
            var updater = Services.Get<UpdaterService>();
            Assert.True(updater.IsNewVersion);
            Assert.Equal("http://localhost:5080/setup-9.9.9.exe", updater.InstallerDownloadUrl);
            Assert.EndsWith(" (Out of date)", Services.Get<SystemTrayVM>().Version);

            await StopStandIn();
            await StartStandIn("--Version=" + typeof(UpdaterService).Assembly.GetName().Version);
            // A new host is built because UpdaterService read the first feed in its constructor.
            // An equal version is not newer, so no update is offered.
            Assert.False(TestHost.Create().Get<UpdaterService>().IsNewVersion);
        }
    }
}
