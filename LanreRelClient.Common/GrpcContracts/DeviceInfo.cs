namespace LanreRelClient.Common.GrpcContracts
{
    public partial class DeviceInfo : IDeviceInfo
    {
    }
}
