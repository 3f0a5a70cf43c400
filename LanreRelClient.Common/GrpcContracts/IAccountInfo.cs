/*
 * Read-only view of an account, as IIncomeClient.GetStatus hands it out.
 */
namespace LanreRelClient.Common.GrpcContracts
{
    public interface IAccountInfo
    {
        string Email { get; }
        float TotalBalanceCredits { get; }
        float HourlyBonusCredits { get; }
        long LastSeenOnlineUnix { get; }
        long LastOnlineBonusUnix { get; }
        ILast24Stats Last24Stats { get; }
    }
}
