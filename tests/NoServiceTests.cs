using System.Threading.Tasks;
using LanreRel.Main.ViewModels;
using Xunit;

namespace LanreRel.Tests
{
    /// <summary>
    /// The jobs' error paths with no Earn service listening.
    /// </summary>
    public class NoServiceTests
    {
        [Fact]
        public void TrayStartReportsServiceConnectionErrorAndSignInWaitsForDevice()
        {
            var tray = TestHost.Create().Get<SystemTrayVM>();

            tray.StartCommand.Execute(null);
            tray.LoginCommand.Execute(null);

            // This is checked right after both commands run. The start error is therefore set
            // without waiting, and the sign-in command leaves it unchanged.
            Assert.Equal("Unable to start. Service connection error!", tray.ErrorMessage);
        }

        [Fact]
        public async Task LoginFormRejectsMalformedEmailThenReportsServerConnectionError()
        {
            var login = TestHost.Create().Get<LoginVM>();

            login.Email = "not-an-email";
            login.LoginCommand.Execute(null);
            Assert.Equal("Invalid email format!", login.ErrorMessage);

            login.Email = "user@example.com";
            login.LoginCommand.Execute(null);
            // A well-formed email clears the earlier error at once. The connection error appears
            // only after the call fails, so it is polled for.
            Assert.Null(login.ErrorMessage);
            Assert.True(await TestHost.WaitUntil(() => login.ErrorMessage == "Server connection error! Please try again later!"));
        }
    }
}
