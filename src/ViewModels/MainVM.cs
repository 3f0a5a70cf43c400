/*
 * Acts as the shell view model, holding the currently shown child view model and the window's busy
 * and visibility flags, all driven by messages. NavigationMessage switches between the login and
 * post-login screens and sets visibility, while NotifyBusyStatusMessage toggles IsBusy. At
 * construction it tries a silent login with stored settings and starts on the post-login screen
 * only if that succeeds.
 */
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using LanreRelClient.Common.GrpcContracts;
using System;
using System.Threading.Tasks;

namespace LanreRel.Main.ViewModels
{
    public class MainVM : ViewModelBase
    {
        private ViewModelBase _currentViewModel;
        private readonly LoginSuccessVM _loginSuccessVM;
        private readonly LoginVM _loginVM;
        private readonly SystemTrayVM _systemTrayVM;
        private readonly IIncomeClient _earnClient;
        private readonly UpdaterService _updaterService;

        [Obsolete("Only for design data", true)]
        public MainVM()
        {
            if (!IsInDesignMode)
                throw new Exception("Use only for design mode");
        }

        /// <summary>
        /// The child view models arrive already constructed, so LoginSuccessVM is registered for
        /// LoggedInMessage before TryLogin below sends one.
        /// </summary>
        public MainVM(LoginVM loginVm, LoginSuccessVM loginSuccessVM, SystemTrayVM systemTrayVM, IIncomeClient earnClient, UpdaterService updaterService)
        {
            //initializing VM
            _loginSuccessVM = loginSuccessVM;
            _loginVM = loginVm;
            _systemTrayVM = systemTrayVM;
            _earnClient = earnClient;
            _updaterService = updaterService;

            //Register messages
            MessengerInstance.Register<NavigationMessage>(this, NavigateTo);
            MessengerInstance.Register<NotifyBusyStatusMessage>(this, UpdateIsBusy);

            // Runs synchronously inside the constructor, so creating this object waits for the
            // server round trips.
            CurrentViewModel = TryLogin() ? _loginSuccessVM : _loginVM;
        }

        public ViewModelBase CurrentViewModel { get => _currentViewModel; set => Set(ref _currentViewModel, value); }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool _isShow;
        public bool IsShow
        {
            get => _isShow;
            set
            {
                _isShow = value;
                RaisePropertyChanged(() => IsShow);
            }
        }

        private void NavigateTo(NavigationMessage message)
        {
            // Setting false first means listeners always see a change to hidden before the
            // requested visibility, even when the window is already shown.
            IsShow = false;
            IsShow = message.MainWindowVisible;

            // Only these two screen types switch the view; others, such as the MainVM type sent
            // when opening the dashboard, change visibility alone.
            if (message.ScreenType == typeof(LoginSuccessVM))
            {
                CurrentViewModel = _loginSuccessVM;
            }
            else if (message.ScreenType == typeof(LoginVM))
            {
                // Returning to the login screen also resets the tray's logged-in flag.
                _systemTrayVM.IsLoggedIn = false;
                CurrentViewModel = _loginVM;
            }
        }

        private void UpdateIsBusy(NotifyBusyStatusMessage message)
        {
            IsBusy = message.IsBusy;
        }

        private bool TryLogin()
        {
            try
            {
                // Silent login is tried only when an email was saved by an earlier successful
                // LoginVM login.
                if (!string.IsNullOrEmpty(Settings.Email))
                {
                    var taskLogin = Task.Run(() => { return _earnClient.Login(); });
                    // Any exception from the client, including one wrapped by Result, lands in the
                    // catch and yields false, so startup falls back to the login screen.
                    if (taskLogin.Result)
                    {
                        var taskStatusResult = Task.Run(() => { return _earnClient.GetStatus(); });

                        MessengerInstance.Send(new LoggedInMessage()
                        {
                            AccountInfo = taskStatusResult.Result.AccountInfo,
                            DeviceInfo = taskStatusResult.Result.DeviceInfo,
                            AuthURL = taskStatusResult.Result.AuthURL
                        });

                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }
}
