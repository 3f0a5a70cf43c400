/*
 * Drives the login form: it validates the email, runs the credential check on a BackgroundWorker,
 * and on success navigates to LoginSuccessVM, forwards the account status as a LoggedInMessage and
 * saves the credentials to Settings. Busy state is signalled to MainVM through
 * NotifyBusyStatusMessage around the background run. Any exception from the worker ends up as
 * ErrorMessage text.
 */
using LanreRelClient.Common.GrpcContracts;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Grpc.Core;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LanreRel.Main.ViewModels
{
    public class LoginVM : ViewModelBase
    {
        private readonly IIncomeClient _earnClient;
        private readonly UpdaterService _updaterService;

        /// <summary>
        /// Marked obsolete as an error so code cannot call it; it serves the designer and throws if
        /// run outside design mode.
        /// </summary>
        [Obsolete("Only for design data", true)]
        public LoginVM()
        {
            if (!IsInDesignMode)
                throw new Exception("Use only for design mode");
        }
        public LoginVM(IIncomeClient earnClient, UpdaterService updaterService)
        {
            _earnClient = earnClient;
            _updaterService = updaterService;
        }

        public bool IsNewVersionAvailable => _updaterService.IsNewVersion;
        public string NewVerionWinUrl => _updaterService.InstallerDownloadUrl;
        /// <summary>
        /// Computed on every read, so each binding refresh makes a new web request.
        /// </summary>
        public string ExternalIpAddress => GetIpAddress();

        private bool _isLoggedIn;
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                _isLoggedIn = value;
                RaisePropertyChanged(() => IsLoggedIn);
            }
        }

        private string _email;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        private string _password;
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        private ICommand _loginCommand;
        public ICommand LoginCommand
        {
            get
            {

                if (_loginCommand == null)
                {
                    _loginCommand = new RelayCommand(() => { BackgroundLogin(); });
                }
                return _loginCommand;
            }

        }


        private void BackgroundLogin()
        {
            //Email validation
            var matchEmail = Regex.IsMatch(Email ?? string.Empty,
                       @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                       RegexOptions.IgnoreCase);

            if (!matchEmail)
            {
                ErrorMessage = "Invalid email format!";
                return;
            }

            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoLogin);
            // Busy is cleared first so every outcome releases the busy indicator.
            worker.RunWorkerCompleted += (s, e) =>
            {
                MessengerInstance.Send(new NotifyBusyStatusMessage { IsBusy = false });
                if (e.Error != null)
                {
                    // e.Error is whatever DoLogin threw, for example the wrong-credentials or
                    // server-connection text.
                    ErrorMessage = e.Error.Message;
                    return;
                }

                // A null result means login succeeded but the status had no AccountInfo; then
                // neither navigation nor an error message follows.
                if (e.Result != null)
                {
                    var loggedInMessage = (LoggedInMessage)e.Result;

                    IsLoggedIn = true;
                    MessengerInstance.Send(new NavigationMessage
                    {
                        ScreenType = typeof(LoginSuccessVM),
                        MainWindowVisible = true
                    });

                    // Sent after navigation; LoginSuccessVM handles it to set its dashboard URL.
                    MessengerInstance.Send(loggedInMessage);
                    // The stored email is what MainVM checks at startup to attempt an automatic
                    // login.
                    Settings.Email = Email;
                    Settings.Password = Password;
                    Settings.SaveSettings();
                }
            };
            // Cleared before the run so an earlier error does not stay on screen while busy.
            ErrorMessage = null;

            MessengerInstance.Send(new NotifyBusyStatusMessage { IsBusy = true });
            worker.RunWorkerAsync();

        }

        private void DoLogin(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Holds the worker thread for five seconds before contacting the server; the UI is
                // not blocked because this runs in DoWork.
                Task.Delay(5000).Wait();

                var taskLogin = Task.Run(() => { return _earnClient.Login(Email, Password); });

                // Result blocks until Login finishes; a gRPC failure surfaces as an
                // AggregateException whose InnerException is the RpcException, which the filter
                // below catches.
                if (taskLogin.Result)
                {

                    var taskStatusResult = Task.Run(() => { return _earnClient.GetStatus(); });
                    if (taskStatusResult.Result.AccountInfo != null)
                    {
                        e.Result = new LoggedInMessage()
                        {
                            AccountInfo = taskStatusResult.Result.AccountInfo,
                            DeviceInfo = taskStatusResult.Result.DeviceInfo,
                            AuthURL = taskStatusResult.Result.AuthURL
                        };
                    }
                }
                else
                {
                    // This exception has no inner exception, so it passes the filter and reaches
                    // RunWorkerCompleted as e.Error unchanged.
                    throw new Exception("Email and/or Password is wrong, try again!");
                }
            }
            catch (Exception ex) when (ex.InnerException is RpcException)
            {
                throw new Exception("Server connection error! Please try again later!");
            }
        }

        private string GetIpAddress()
        {
            try
            {
                // The response body from ipinfo.io is decoded as UTF-8 and returned as is; any
                // failure returns an error text in its place, so the binding always gets a string.
                using var webClient = new WebClient();
                var utf8 = new UTF8Encoding();
                return utf8.GetString(webClient.DownloadData("http://ipinfo.io/ip"));
            }
            catch (Exception)
            {
                return "Internet Connection error!";
            }
        }
    }
}
