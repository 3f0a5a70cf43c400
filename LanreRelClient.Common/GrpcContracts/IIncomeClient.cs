using System.Threading.Tasks;

namespace LanreRelClient.Common.GrpcContracts
{
    /// <summary>
    /// Client of the local Earn service.
    /// </summary>
    public interface IIncomeClient
    {
        /// <summary>
        /// Signs in with the email and password, when given; true once this device is linked.
        /// </summary>
        Task<bool> Login(string email = null, string password = null);

        Task Logout();

        Task<(bool IsActive, string AuthURL, IAccountInfo AccountInfo, IDeviceInfo DeviceInfo)> GetStatus();

        Task Start();

        Task Stop();
    }
}
