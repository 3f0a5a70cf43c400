namespace LanreRelClient.Common.GrpcContracts
{
    public partial class Last24Stats : ILast24Stats
    {
    }
}
