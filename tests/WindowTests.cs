using System.IO;
using System.Threading.Tasks;
using LanreRel.Main;
using LanreRel.Main.ViewModels;
using Xunit;

namespace LanreRel.Tests
{
    public class WindowTests : StandInTest
    {
        [Fact]
        public async Task LoginFormSignsInWithRightPasswordOnlyAndSavesSettings()
        {
            await LinkDevice();
            var login = Services.Get<LoginVM>();
            login.Email = "user@example.com";
            login.Password = "wrong";
            login.LoginCommand.Execute(null);
            // A wrong password makes Login return false. The form shows this message and stays on
            // LoginVM.
            Assert.True(await TestHost.WaitUntil(() => login.ErrorMessage == "Email and/or Password is wrong, try again!"));

            var main = Services.Get<MainVM>();
            Assert.IsType<LoginVM>(main.CurrentViewModel);
            login.Password = "secret";
            login.LoginCommand.Execute(null);

            Assert.True(await TestHost.WaitUntil(() => main.CurrentViewModel is LoginSuccessVM));
            // The file appears asynchronously, so it is polled for. TestHost's XDG_CONFIG_HOME
            // places it at SettingsFile.
            Assert.True(await TestHost.WaitUntil(() => File.Exists(TestHost.SettingsFile)));
            Assert.Contains("user@example.com", File.ReadAllText(TestHost.SettingsFile));
            Assert.Equal("secret", Settings.Password);
        }

        [Fact]
        public async Task SignedInScreenOpensDashboardThenLogsOut()
        {
            await LinkDevice();
            Settings.Email = "user@example.com";
            var main = Services.Get<MainVM>();
            var screen = Assert.IsType<LoginSuccessVM>(main.CurrentViewModel);
            // IsShow is set to true first, so the next assertion shows that opening the dashboard
            // hides the window.
            main.IsShow = true;

            screen.NavigateCommand.Execute(null);
            Assert.True(await BrowserOpened((await Client.GetStatus()).AuthURL));
            Assert.False(main.IsShow);

            screen.LogoutCommand.Execute(null);
            Assert.IsType<LoginVM>(main.CurrentViewModel);
            Assert.True(main.IsShow);
            Assert.False(await Client.Login());
        }

        [Fact]
        public async Task SavedLoginResumesAndStartsEarning()
        {
            await LinkDevice();
            Settings.Email = "user@example.com";

            var main = Services.Get<MainVM>();
            var tray = Services.Get<SystemTrayVM>();

            Assert.IsType<LoginSuccessVM>(main.CurrentViewModel);
            // Earning is already active at the first check, with no wait, once the view models are
            // resolved with a saved login.
            Assert.True((await Client.GetStatus()).IsActive);
            Assert.True(await TestHost.WaitUntil(() => tray.IsActive));
        }
    }
}
