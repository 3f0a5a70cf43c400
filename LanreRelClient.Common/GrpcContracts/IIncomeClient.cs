using System.Threading.Tasks;

namespace LanreRelClient.Common.GrpcContracts
{
    /// <summary>
    /// Client of the local Earn service.
    /// </summary>
    public interface IIncomeClient
    {
        Task<bool> Login();

        Task Logout();

        Task<(bool IsActive, string AuthURL, IAccountInfo AccountInfo, IDeviceInfo DeviceInfo)> GetStatus();

        Task Start();

        Task Stop();
    }
}
