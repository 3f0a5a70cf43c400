/*
 * Backs the screen shown after login, holding the dashboard URL delivered by a LoggedInMessage and
 * exposing two commands. NavigateCommand opens that URL with the shell and asks for the main
 * window to be hidden. LogoutCommand waits for the income client's logout, then requests the login
 * screen.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Diagnostics;
using System;
using LanreRelClient.Common.GrpcContracts;
using Grpc.Core;
using System.Threading.Tasks;

namespace LanreRel.Main.ViewModels
{
    public class LoginSuccessVM : ViewModelBase
    {
        private readonly IIncomeClient _earnClient;
        private readonly UpdaterService _updaterService;
        public LoginSuccessVM(IIncomeClient earnClient, UpdaterService updaterService)
        {
            _earnClient = earnClient;
            _updaterService = updaterService;
            // Registration happens at construction; MainVM receives this object through its
            // constructor, so it is already listening when MainVM's startup login sends a
            // LoggedInMessage.
            MessengerInstance.Register<LoggedInMessage>(this, OnLoggedIn);
        }

        public bool IsNewVersionAvailable => _updaterService.IsNewVersion;
        public string NewVerionWinUrl => _updaterService.InstallerDownloadUrl;

        private string _authenticatedDashboardUrl;

        public string AuthenticatedDashboardUrl
        {
            get => _authenticatedDashboardUrl;
            set
            {
                _authenticatedDashboardUrl = value;
                RaisePropertyChanged(() => AuthenticatedDashboardUrl);
            }
        }

        private ICommand _logoutCommand;
        public ICommand LogoutCommand
        {
            get
            {
                if (_logoutCommand == null)
                {
                    _logoutCommand = new RelayCommand(() => { DoLogout(); });
                }
                return _logoutCommand;
            }

        }
        private ICommand _navigateCommand;
        public ICommand NavigateCommand
        {
            get
            {
                if (_navigateCommand == null)
                {
                    // The URL is read when the command executes, not when it is created, so a
                    // later LoggedInMessage is still honoured.
                    _navigateCommand = new RelayCommand(() => { DoNavigation(AuthenticatedDashboardUrl); });
                }
                return _navigateCommand;
            }

        }

        private void DoNavigation(string dashboardUrl)
        {
            // Anything that is not an absolute http or https URL, null included, is ignored and
            // the window stays as it is.
            if (!Uri.TryCreate(dashboardUrl, UriKind.Absolute, out var dashboardUri)
                || (dashboardUri.Scheme != Uri.UriSchemeHttp && dashboardUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            Process.Start(new ProcessStartInfo(dashboardUri.AbsoluteUri) { UseShellExecute = true });

            // MainVM matches neither of its screen branches for this type, so only window
            // visibility changes.
            MessengerInstance.Send(new NavigationMessage
            {
                ScreenType = typeof(MainVM),
                MainWindowVisible = false
            });
        }



        private void DoLogout()
        {
            try
            {
                // Wait blocks the calling thread until logout completes, and a failure in the task
                // arrives wrapped in an AggregateException, which is why the filter tests
                // InnerException.
                Task.Run(() => { return _earnClient.Logout(); }).Wait();

                MessengerInstance.Send(new NavigationMessage
                {
                    ScreenType = typeof(LoginVM),
                    MainWindowVisible = true
                });
            }
            catch (Exception ex) when (ex.InnerException is RpcException)
            {
                // Only gRPC failures are rewrapped, keeping the original as inner exception;
                // others propagate unchanged, and in either case no navigation happens.
                throw new Exception("Server connection error!", ex);
            }
        }

        private void OnLoggedIn(LoggedInMessage loggedInMessage)
        {
            AuthenticatedDashboardUrl = loggedInMessage.AuthURL;
        }
    }
}
