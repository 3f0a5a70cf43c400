/*
 * Maps IAccountInfo.Last24Stats, which is typed as the interface, onto the class's own
 * Last24Stats.
 */
namespace LanreRelClient.Common.GrpcContracts
{
    public partial class AccountInfo : IAccountInfo
    {
        ILast24Stats IAccountInfo.Last24Stats => Last24Stats;
    }
}
