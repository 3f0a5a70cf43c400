/*
 * Online minutes and earned credits that IAccountInfo.Last24Stats carries.
 */
namespace LanreRelClient.Common.GrpcContracts
{
    public interface ILast24Stats
    {
        long TimeOnlineMinutes { get; }
        float EarnedCredits { get; }
    }
}
