/*
 * Device id and name that IIncomeClient.GetStatus reports.
 */
namespace LanreRelClient.Common.GrpcContracts
{
    public interface IDeviceInfo
    {
        string Id { get; }
        string Name { get; }
    }
}
