using LanreRelClient.Common.GrpcContracts;

namespace LanreRel.Main
{
    /// <summary>
    /// Sent once the device is linked to an account.
    /// </summary>
    public class LoggedInMessage
    {
        public IAccountInfo AccountInfo { get; set; }
        public IDeviceInfo DeviceInfo { get; set; }
        public string AuthURL { get; set; }
    }
}
