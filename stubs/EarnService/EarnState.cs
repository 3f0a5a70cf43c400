using System;
using System.Text;
using LanreRelClient.Common.GrpcContracts;

namespace EarnStandIn
{
    /// <summary>
    /// Stand-in for the local Earn service's state, in memory: this device, the linked account or
    /// none, and whether earning runs. Credits accrue from the clock at the hourly bonus rate.
    /// </summary>
    public class EarnState
    {
        private readonly object _lock = new object();
        private readonly string _email;
        private readonly string _password;
        private readonly float _hourlyBonusCredits;
        private readonly string _dashboardUrl;
        private bool _isLinked;
        private long _sessionStartUnix;
        private float _balance;
        private float _earned;
        private long _onlineSeconds;

        public EarnState(string email, string password, float hourlyBonusCredits, string dashboardUrl)
        {
            _email = email;
            _password = password;
            _hourlyBonusCredits = hourlyBonusCredits;
            DeviceId = Guid.NewGuid().ToString("N");
            _dashboardUrl = dashboardUrl + "?device=" + DeviceId;
        }

        public string DeviceId { get; }

        public bool IsLinked
        {
            get
            {
                lock (_lock)
                {
                    return _isLinked;
                }
            }
        }

        /// <summary>
        /// Links this device to the account when the Base64 id is this device's.
        /// </summary>
        public bool Link(string encodedDeviceId)
        {
            if (encodedDeviceId != Convert.ToBase64String(Encoding.UTF8.GetBytes(DeviceId)))
            {
                return false;
            }
            lock (_lock)
            {
                _isLinked = true;
            }
            return true;
        }

        /// <summary>
        /// Links this device when the email and password are the account's.
        /// </summary>
        public bool SignIn(string email, string password)
        {
            if (email != _email || password != _password)
            {
                return false;
            }
            lock (_lock)
            {
                _isLinked = true;
            }
            return true;
        }

        public void Unlink()
        {
            lock (_lock)
            {
                StopEarning();
                _isLinked = false;
            }
        }

        /// <summary>
        /// Starts or stops earning; false while no account is linked.
        /// </summary>
        public bool SetEarning(bool earning)
        {
            lock (_lock)
            {
                if (!_isLinked)
                {
                    return false;
                }
                if (!earning)
                {
                    StopEarning();
                }
                else if (_sessionStartUnix == 0)
                {
                    _sessionStartUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
                return true;
            }
        }

        public StatusReply Status()
        {
            lock (_lock)
            {
                var reply = new StatusReply
                {
                    IsActive = _sessionStartUnix != 0,
                    AuthUrl = _dashboardUrl,
                    DeviceInfo = new DeviceInfo { Id = DeviceId, Name = Environment.MachineName }
                };
                if (_isLinked)
                {
                    // The balance is the snapshot taken when the session began; the client
                    // extrapolates from it.
                    reply.AccountInfo = new AccountInfo
                    {
                        Email = _email,
                        TotalBalanceCredits = _balance,
                        HourlyBonusCredits = _hourlyBonusCredits,
                        LastSeenOnlineUnix = _sessionStartUnix,
                        LastOnlineBonusUnix = _sessionStartUnix,
                        Last24Stats = new Last24Stats { TimeOnlineMinutes = _onlineSeconds / 60, EarnedCredits = _earned }
                    };
                }
                return reply;
            }
        }

        /// <summary>
        /// Folds the running session into the snapshot.
        /// </summary>
        private void StopEarning()
        {
            if (_sessionStartUnix == 0)
            {
                return;
            }
            var seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - _sessionStartUnix;
            var credits = seconds * _hourlyBonusCredits / 3600f;
            _balance += credits;
            _earned += credits;
            _onlineSeconds += seconds;
            _sessionStartUnix = 0;
        }
    }
}
