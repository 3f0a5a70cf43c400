using System;
using System.Threading.Tasks;
using LanreRel.Main.Resources;
using LanreRel.Main.ViewModels;
using Xunit;

namespace LanreRel.Tests
{
    public class TrayTests : StandInTest
    {
        [Fact]
        public async Task UnlinkedTrayOpensSignInAndPollsUntilLoggedIn()
        {
            var tray = Services.Get<SystemTrayVM>();

            // The test never links the device itself. The login it waits for has to come from the
            // opened sign-in URL being requested.
            Assert.True(await BrowserOpened(await LoginUrl()));
            Assert.True(await TestHost.WaitUntil(() => tray.IsLoggedIn));
            Assert.Equal("user@example.com", tray.Email);
            Assert.Equal(Environment.MachineName, tray.DeviceName);
        }

        [Fact]
        public async Task StartAndStopCommandsDriveEarning()
        {
            await LinkDevice();
            var tray = Services.Get<SystemTrayVM>();
            Assert.False(tray.IsActive);

            tray.StartCommand.Execute(null);
            // The service's status is checked right after Execute without waiting, while the
            // tray's own IsActive is polled.
            Assert.True((await Client.GetStatus()).IsActive);
            Assert.True(await TestHost.WaitUntil(() => tray.IsActive));

            tray.StopCommand.Execute(null);
            Assert.False((await Client.GetStatus()).IsActive);
            Assert.True(await TestHost.WaitUntil(() => !tray.IsActive));
        }

        [Fact]
        public async Task LiveFiguresMoveBetweenPolls()
        {
            await LinkDevice();
            await Client.Start();
            var tray = Services.Get<SystemTrayVM>();

            Assert.True(await TestHost.WaitUntil(() => tray.TimeOnline != null));
            var balance = tray.Balance;
            await Task.Delay(3000);
            Assert.True(tray.Balance > balance);
        }

        [Fact]
        public async Task LogoutCommandUnlinksDevice()
        {
            await LinkDevice();
            var tray = Services.Get<SystemTrayVM>();
            Assert.True(tray.IsLoggedIn);

            tray.LogoutCommand.Execute(null);

            Assert.False(tray.IsLoggedIn);
            Assert.False(await Client.Login());
        }

        [Fact]
        public async Task LinkCommandsOpenDashboardAndHomePage()
        {
            await LinkDevice();
            var tray = Services.Get<SystemTrayVM>();

            tray.GoToDashboardCommand.Execute(null);
            tray.GoToHomePageCommand.Execute(null);

            Assert.True(await BrowserOpened(tray.AuthenticatedDashboardUrl));
            Assert.True(await BrowserOpened(UrlResource.HomePage));
        }
    }
}
