/*
 * Drives the tray view: it reads device, account and earnings status from the earn service through
 * IIncomeClient and exposes it as bindable properties and commands. Three timers share this state:
 * login polling asks every 10 s whether the device was linked, status polling refreshes everything
 * every 30 s, and a 1 s timer extrapolates online time, today's earnings and balance from the last
 * fetched account data. The constructor creates the timers first, then fetches status, and whether
 * an email came back decides which timers run. Start and Stop call the service and then poll in
 * the background until its active flag matches. Service calls block on tasks, so failures arrive
 * wrapped and are filtered by an inner RpcException.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Timers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Grpc.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using LanreRelClient.Common.GrpcContracts;
using System.Threading.Tasks;
using LanreRel.Main.Resources;
using System.Windows.Input;
using System.Windows;
using LanreRelClient.Common;
using System.ComponentModel;

namespace LanreRel.Main.ViewModels
{
    /// <summary>
    /// Registered as a singleton; timer ticks run on thread-pool threads while commands run from
    /// the view, and both write the same fields.
    /// </summary>
    public class SystemTrayVM : ViewModelBase
    {
        #region Initialization Methods

        /// <summary>
        /// Marked obsolete as an error, so compiled code cannot call it; the designer can, and
        /// outside design mode it throws.
        /// </summary>
        [Obsolete("Only for design data", true)]
        public SystemTrayVM()
        {
            if (!IsInDesignMode)
            {
                throw new Exception("Use only for design mode");
            }
        }

        /// <summary>
        /// Order matters: the messenger registration and all three timers must exist before
        /// UpdateStatus, because UpdateStatus fills Email and the device id that pick the branch
        /// below, and both branches switch timers.
        /// </summary>
        public SystemTrayVM(IIncomeClient earnClient, UpdaterService updaterService, ILogger<SystemTrayVM> logger)
        {
            // A LoggedInMessage sent elsewhere in the app is routed into
            // OnLoggedIn(LoggedInMessage).
            MessengerInstance.Register<LoggedInMessage>(this, OnLoggedIn);

            _earnClient = earnClient;
            _updaterService = updaterService;
            _logger = logger;

            InitializeStatusPolling();
            InitializeLoginPolling();
            Initialize24hCalculation();

            // Load Earn Account Status
            _logger.LogDebug("Try to get status");
            this.UpdateStatus();

            // A non-empty email means the service reported a linked account, so login polling
            // stops and the status and calculation timers run; otherwise the browser goes to the
            // sign-in page and login polling stays on.
            if (!string.IsNullOrEmpty(this.Email))
            {
                _logger.LogDebug("User has logged in, get lastest status!");

                IsLoggedIn = true;
                _loginPolling.Enabled = false;
                _statusPolling.Enabled = true;
                _calculationTimer.Enabled = true;
            }
            else
            {
                _logger.LogDebug("User hasn't logged in yet, get deviceId for logging in!");

                GoToLoginUrl();
                _loginPolling.Enabled = true;
            }
        }

        /// <summary>
        /// Opens the sign-in page with the device id, UTF-8 encoded and then Base64, as the format
        /// argument of UrlResource.LoginUrl. With no device id yet, status polling is switched on
        /// so a later tick can fetch one.
        /// </summary>
        private void GoToLoginUrl()
        {
            if (!string.IsNullOrEmpty(_deviceId))
            {
                var plainTextBytes = Encoding.UTF8.GetBytes(_deviceId);
                string encoded = Convert.ToBase64String(plainTextBytes);
                _logger.LogInformation($"DeviceId: {_deviceId}");
                _logger.LogInformation($"Encoded: {encoded}");
                NavigateToUrl(string.Format(UrlResource.LoginUrl, encoded));
            }
            else
            {
                _statusPolling.Enabled = true;
            }
        }

        /// <summary>
        /// Builds the 1 s timer that, between 30 s status fetches, extrapolates figures locally
        /// from the last Last24Stats and account info; it starts disabled and is enabled once an
        /// account is linked.
        /// </summary>
        private void Initialize24hCalculation()
        {
            _calculationTimer = new System.Timers.Timer();
            // Update every 1s
            _calculationTimer.Interval = RecalculationInterval;
            _calculationTimer.Enabled = false;
            _calculationTimer.AutoReset = true;
            _calculationTimer.Elapsed += (s, e) =>
            {
                // Both are null before the first successful fetch, and the account info is cleared
                // again on logout; the tick then leaves the displayed values as they are.
                if (_last24Stats == null || _accountInfo == null)
                    return;

                // A zero LastSeenOnlineUnix leaves TimeOnline unchanged.
                if (_accountInfo.LastSeenOnlineUnix != 0)
                {
                    // Minutes from the stats plus seconds since last seen online, plus one.
                    // Example: 90 minutes and 120 s since last seen give 5400 + 120 + 1 = 5521 s,
                    // shown as 1h32m1s. Only the hours, minutes and seconds components are
                    // printed, so whole days do not appear.
                    _timeOnlineSeconds = _last24Stats.TimeOnlineMinutes * 60 + 
                        DateTimeOffset.UtcNow.ToUnixTimeSeconds() - _accountInfo.LastSeenOnlineUnix + 1;
                    var time = TimeSpan.FromSeconds(_timeOnlineSeconds);

                    TimeOnline = $"{ time.Hours}h{time.Minutes}m{time.Seconds}s";
                }


                // Both figures grow at HourlyBonusCredits per hour since the last bonus time and
                // are rounded to three decimals. Example: EarnedCredits 2.5, hourly bonus 3.6 and
                // 100 s elapsed give 2.5 + 100 * 0.001 = 2.6.
                if (_accountInfo.LastOnlineBonusUnix != 0)
                {
                    TodayEarned = MathF.Round(_last24Stats.EarnedCredits + 
                        (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - _accountInfo.LastOnlineBonusUnix) * (_accountInfo.HourlyBonusCredits / 60f / 60f), 3);
                    // Formula: lastAccurateBalance + (nowUnix - lastAccurateBalanceUnix) * (hourBonus / 60 / 60)
                    Balance = MathF.Round(_accountInfo.TotalBalanceCredits + 
                        (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - _accountInfo.LastOnlineBonusUnix) * (_accountInfo.HourlyBonusCredits / 60f / 60f), 3);
                }
                else
                {
                    // Without a bonus timestamp there is no start time for the rate, so the
                    // fetched values are shown unchanged.
                    TodayEarned = _last24Stats.EarnedCredits;
                    Balance = _accountInfo.TotalBalanceCredits;
                }
            };
        }

        /// <summary>
        /// Creates the 10 s timer that asks the service whether the device has been linked; it is
        /// enabled at creation, and the constructor turns it off again when an account is already
        /// known.
        /// </summary>
        private void InitializeLoginPolling()
        {
            _loginPolling = new System.Timers.Timer();
            // Update every 10s
            _loginPolling.Interval = LoginPollingInterval;
            _loginPolling.Enabled = true;
            _loginPolling.AutoReset = true;
            _loginPolling.Elapsed += (s, e) =>
            {
                // Blocks this timer thread until Login returns.
                var isLinked = Task.Run(() => _earnClient.Login()).Result;

                if (isLinked)
                {
                    _logger.LogDebug("User has logged in, stop polling for logging in and fetch the status, start polling for status and calculation");

                    // Login polling is turned off first, then the status and calculation timers
                    // on, before the fetch that fills the displayed values; IsLoggedIn is set
                    // last.
                    _loginPolling.Enabled = false;
                    _statusPolling.Enabled = true;
                    _calculationTimer.Enabled = true;

                    UpdateStatus();

                    IsLoggedIn = true;
                }
            };
        }
        /// <summary>
        /// Creates the 30 s status timer. Start sets Enabled to true, so despite the line before it
        /// the timer runs from construction; the handler is attached well before the first tick
        /// fires.
        /// </summary>
        private void InitializeStatusPolling()
        {
            _statusPolling = new System.Timers.Timer();
            _statusPolling.Interval = StatusPollingInterval;
            _statusPolling.AutoReset = true;
            _statusPolling.Enabled = false;
            _statusPolling.Start();

            _statusPolling.Elapsed += (s, e) =>
            {
                UpdateStatus();
            };
        }
        #endregion

        #region Properties
        /// <summary>
        /// Rewritten by the calculation timer every second as hours, minutes and seconds.
        /// </summary>
        public string TimeOnline
        {
            get { return _timeOnline; }
            set
            {
                _timeOnline = value;
                RaisePropertyChanged(() => TimeOnline);
            }
        }

        /// <summary>
        /// Starts as UrlResource.Dashboard, is replaced by the URL carried in a LoggedInMessage,
        /// and is set to null on logout.
        /// </summary>
        public string AuthenticatedDashboardUrl
        {
            get { return _authenticatedDashboardUrl; }
            set
            {
                _authenticatedDashboardUrl = value;
                RaisePropertyChanged(() => AuthenticatedDashboardUrl);
            }
        }

        /// <summary>
        /// Written every second by the calculation timer; each set raises a change notification
        /// even when the value is the same.
        /// </summary>
        public float Balance
        {
            get { return _balance; }
            set
            {
                _balance = value;
                RaisePropertyChanged(() => Balance);
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                RaisePropertyChanged(() => DeviceName);
            }
        }

        /// <summary>
        /// Set only by UpdateStatus and OnLoggedIn; the constructor treats an empty or null value
        /// as not logged in.
        /// </summary>
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        /// <summary>
        /// Set by failing service calls; nothing in this class clears it.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Built once on first read; opens AuthenticatedDashboardUrl in the default browser.
        /// </summary>
        public ICommand GoToDashboardCommand
        {
            get
            {
                return _goToDashboardCommand ?? (_goToDashboardCommand =
                  new RelayCommand(() =>
                  {
                      NavigateToUrl(AuthenticatedDashboardUrl);
                  }));
            }
        }

        public ICommand GoToHomePageCommand
        {
            get
            {
                return _goToHomePageCommand ?? (_goToHomePageCommand =
                  new RelayCommand(() =>
                  {
                      NavigateToUrl(UrlResource.HomePage);
                  }));
            }
        }

        /// <summary>
        /// Whether the service reports the earner as running. IsNotRunning is derived from it, so
        /// its change is raised here too.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                RaisePropertyChanged(() => IsActive);
                RaisePropertyChanged(() => IsNotRunning);
            }
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set
            {
                _isLoggedIn = value;
                RaisePropertyChanged(() => IsLoggedIn);
            }
        }

        public bool IsNotRunning { get { return !_isActive; } }

        /// <summary>
        /// The calculation timer reads the field behind this; it is null while no account is
        /// linked.
        /// </summary>
        public ILast24Stats Last24Stats
        {
            get
            {
                return _last24Stats;
            }
            set
            {
                _last24Stats = value;
                RaisePropertyChanged(() => Last24Stats);
            }
        }

        /// <summary>
        /// Each read of this property while no device id is known triggers a blocking status fetch
        /// to try to obtain one; the command itself is created once.
        /// </summary>
        public ICommand LoginCommand
        {
            get
            {
                // If can't login as grpc has lost connection
                if (string.IsNullOrEmpty(_deviceId))
                {
                    UpdateStatus();
                }

                return _loginCommand ?? (_loginCommand =
                  new RelayCommand(() =>
                  {
                      // Already linked; opening the sign-in page again would be pointless. With no
                      // device id yet (the service stayed unreachable), status polling fetches it.
                      if (IsLoggedIn == true || string.IsNullOrEmpty(_deviceId))
                      {
                          return;
                      }
                      // Same encoding as GoToLoginUrl; login polling is re-enabled so that a link
                      // made in the browser is noticed within 10 s.
                      var plainTextBytes = Encoding.UTF8.GetBytes(_deviceId);
                      string encoded = Convert.ToBase64String(plainTextBytes);
                      NavigateToUrl(string.Format(UrlResource.LoginUrl, encoded));
                      _loginPolling.Enabled = true;
                  }));
            }
        }

        public ICommand LogoutCommand
        {
            get
            {
                return _logoutCommand ?? (_logoutCommand =
                  new RelayCommand(() =>
                  {
                      DoLogout();
                  }));
            }
        }

        /// <summary>
        /// Start and Stop block the caller until the service answers.
        /// </summary>
        public ICommand StartCommand
        {
            get
            {
                return _startCommand ?? (_startCommand =
                  new RelayCommand(() =>
                  {
                      Start();
                  }));
            }
        }

        public ICommand StopCommand
        {
            get
            {
                return _stopCommand ?? (_stopCommand =
                  new RelayCommand(() =>
                  {
                      Stop();
                  }));
            }
        }

        public float TodayEarned
        {
            get { return _todayEarned; }
            set
            {
                _todayEarned = value;
                RaisePropertyChanged(() => TodayEarned);
            }
        }

        /// <summary>
        /// Computed on every read; no change notification is raised when IsNewVersion changes, so
        /// bound views show the value from their last read.
        /// </summary>
        public string Version
        {
            get
            {
                var isOutOfDate = _updaterService.IsNewVersion ? " (Out of date)" : string.Empty;
                return _version + isOutOfDate;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Waits for the service's Logout. Wait wraps failures in an AggregateException, which is
        /// why the filter looks at the inner exception; any other failure propagates. On success
        /// the timers stop and account state is cleared, so the calculation tick returns early.
        /// Login polling is not restarted here; LoginCommand turns it back on.
        /// </summary>
        private void DoLogout()
        {
            try
            {
                _logger.LogDebug("Logging out");
                Task.Run(() => _earnClient.Logout()).Wait();

                _logger.LogDebug("User has logged out, clear account info and stop polling for status and calculation");

                // Update the status to logged out
                IsLoggedIn = false;
                // Stop polling for 30s
                _statusPolling.Enabled = false;
                // Stop calculating time
                _calculationTimer.Enabled = false;
                _accountInfo = null;
                AuthenticatedDashboardUrl = null;
            }
            catch (Exception ex) when (ex.InnerException is RpcException)
            {
                _logger.LogError(ex, "Service connection error!");
                ErrorMessage = "Unable to logout. Service connection error!";
            }
        }

        /// <summary>
        /// Asks, through the messenger, for the login screen with the main window shown.
        /// </summary>
        private void NavigateToLoginWindow()
        {
            MessengerInstance.Send(new NavigationMessage
            {
                ScreenType = typeof(LoginVM),
                MainWindowVisible = true
            });
        }

        /// <summary>
        /// UseShellExecute lets the operating system open the URL in the default browser.
        /// </summary>
        private void NavigateToUrl(string dashboardUrl)
        {
            Process.Start(new ProcessStartInfo(dashboardUrl) { UseShellExecute = true });
        }

        /// <summary>
        /// Marks the user logged in, starts earning, copies the email and dashboard URL from the
        /// message, then refreshes status. Requires message.AccountInfo to be non-null.
        /// </summary>
        private void OnLoggedIn(LoggedInMessage message)
        {
            try
            {
                IsLoggedIn = true;
                Start();

                Email = message.AccountInfo.Email;
                AuthenticatedDashboardUrl = message.AuthURL;

                UpdateStatus();
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.PermissionDenied)
            {
                _logger.LogError(ex, "You have not logged in yet!");
                ErrorMessage = "Unable to update status. Service connection error!";
            }
            catch (RpcException ex)
            {
                _logger.LogError(ex, "Server connection error!");
                ErrorMessage = "Unable to update status. Service connection error!";
            }
        }

        /// <summary>
        /// Same steps from the cached account info instead of a message, plus the switch from login
        /// polling to status polling; _accountInfo must be set before calling it.
        /// </summary>
        private void OnLoggedIn()
        {
            IsLoggedIn = true;
            // Workaround for start
            Start();

            Email = _accountInfo.Email;

            // Stop Login checking
            _loginPolling.Enabled = false;
            // Start Status polling
            _statusPolling.Enabled = true;
        }

        /// <summary>
        /// Asks the service to start, then checks in the background until the service reports
        /// active.
        /// </summary>
        private void Start()
        {
            try
            {
                _logger.LogInformation("Call Earn service - Start");
                Task.Run(() => _earnClient.Start()).Wait();
                
                // Check IsActive status as fast as possible
                UpdateStatus(true);
            }
            catch (Exception ex) when (ex.InnerException is RpcException)
            {
                _logger.LogError(ex, "Service connection error!");
                ErrorMessage = "Unable to start. Service connection error!";
            }
        }

        private void Stop()
        {
            try
            {
                _logger.LogInformation("Call Earn service - Stop");
                Task.Run(() => _earnClient.Stop()).Wait();

                // Check IsActive status as fast as possible
                UpdateStatus(false);
            }
            catch (Exception ex) when (ex.InnerException is RpcException)
            {
                _logger.LogError(ex, "Service connection error!");
                ErrorMessage = "Unable to stop. Service connection error!";
            }
        }

        /// <summary>
        /// Runs UpdateStatusWorker_DoWork on a BackgroundWorker with the expected state, and sets
        /// IsActive to that state only after the worker sees the service match it. A service error
        /// ends the worker; it is logged and IsActive keeps its value.
        /// </summary>
        private void UpdateStatus(bool runningCheck)
        {
            _logger.LogInformation("Check IsActive status on Earn service: {0}", runningCheck);
            var worker = new BackgroundWorker();
            worker.DoWork += UpdateStatusWorker_DoWork;
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    _logger.LogError(e.Error, "Service connection error!");
                    return;
                }
                IsActive = runningCheck;
                _logger.LogInformation("Status IsActive: {0}", runningCheck);
            };

            worker.RunWorkerAsync(runningCheck);
        }

        /// <summary>
        /// Synchronous status fetch used by the constructor, timers and commands. Result blocks the
        /// caller and wraps failures in an AggregateException, hence the inner RpcException filter;
        /// on such a failure every field keeps its value.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                // DeviceInfo holds the device. Without it nothing is updated, and the previous values
                // stay visible.
                var status = Task.Run(() => _earnClient.GetStatus()).Result;

                if (status.DeviceInfo != null)
                {
                    DeviceName = status.DeviceInfo.Name;
                    // This id is what GoToLoginUrl and LoginCommand encode into the sign-in URL.
                    _deviceId = status.DeviceInfo.Id;
                    _accountInfo = status.AccountInfo;
                    // AccountInfo may be null, meaning no linked account; Email then becomes null, which
                    // the constructor reads as logged out.
                    Email = status.AccountInfo?.Email;
                    IsActive = status.IsActive;
                    Last24Stats = status.AccountInfo?.Last24Stats;
                }
            }
            catch (Exception ex) when (ex.InnerException is RpcException)
            {
                _logger.LogError(ex, "Service connection error!");
            }
        }

        /// <summary>
        /// Starts with the opposite of the expected state, so the loop runs at least once. Each
        /// pass waits 5 s and then reads the service; replies without AccountInfo leave the state
        /// unchanged, so the loop continues until a linked account reports the expected state. An
        /// exception from GetStatus ends the work with an error.
        /// </summary>
        private void UpdateStatusWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isActive = !(bool)e.Argument;

            while (isActive != ((bool)e.Argument))
            {
                Task.Delay(5000).Wait();
                var status = Task.Run(() => _earnClient.GetStatus()).Result;

                if (status.AccountInfo != null)
                {
                    isActive = status.IsActive;
                }
            }
        }
        #endregion

        #region private members
        private readonly IIncomeClient _earnClient;
        private readonly ILogger<SystemTrayVM> _logger;
        private readonly UpdaterService _updaterService;
        private Timer _statusPolling;
        private Timer _calculationTimer;
        private Timer _loginPolling;
        private long _timeOnlineSeconds;
        /// <summary>
        /// Last fetched account; the calculation timer reads it and logout clears it.
        /// </summary>
        private IAccountInfo _accountInfo;
        private string _authenticatedDashboardUrl = UrlResource.Dashboard;
        private float _balance;
        private string _deviceName;
        private string _email;
        private string _errorMessage;
        private ICommand _goToDashboardCommand;
        private ICommand _goToHomePageCommand;
        private bool _isActive;
        private bool _isLoggedIn;
        private ILast24Stats _last24Stats;
        private ICommand _loginCommand;
        private ICommand _logoutCommand;
        private ICommand _startCommand;
        private ICommand _stopCommand;
        private float _todayEarned;
        private string _timeOnline;
        /// <summary>
        /// Filled from the service's DeviceInfo; empty until the first fetch that returns a device.
        /// </summary>
        private string _deviceId;
        /// <summary>
        /// Assembly version, fixed at construction; the Version property appends the out-of-date
        /// marker.
        /// </summary>
        private string _version = $"Version: {typeof(SystemTrayVM).Assembly.GetName().Version }";

        // Pooling settings
        private const int LoginPollingInterval = 10 * 1000;
        /// <summary>
        /// All three are milliseconds, as Timer.Interval expects.
        /// </summary>
        private const int StatusPollingInterval = 30 * 1000;
        // Make sure time running change each seconds
        private const int RecalculationInterval = 1 * 1000;
        #endregion
    }
}
