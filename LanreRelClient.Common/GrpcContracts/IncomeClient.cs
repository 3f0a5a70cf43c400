/*
 * Each IIncomeClient method makes one unary call on the EarnService client and awaits its reply.
 * All calls share one channel, which the constructor opens for the given address. Calls with
 * nothing to send pass an Empty request.
 */
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Net.Client;

namespace LanreRelClient.Common.GrpcContracts
{
    /// <summary>
    /// IIncomeClient over gRPC. RpcException is let through as it is.
    /// </summary>
    public class IncomeClient : IIncomeClient
    {
        private readonly EarnService.EarnServiceClient _client;

        public IncomeClient(string address)
        {
            _client = new EarnService.EarnServiceClient(GrpcChannel.ForAddress(address));
        }

        public async Task<bool> Login(string email = null, string password = null)
        {
            // A null email or password becomes an empty string, because protobuf string fields do
            // not accept null. Login() with no arguments therefore sends empty credentials.
            return (await _client.LoginAsync(new LoginRequest { Email = email ?? string.Empty, Password = password ?? string.Empty })).Value;
        }

        public async Task Logout()
        {
            await _client.LogoutAsync(new Empty());
        }

        public async Task<(bool IsActive, string AuthURL, IAccountInfo AccountInfo, IDeviceInfo DeviceInfo)> GetStatus()
        {
            var reply = await _client.GetStatusAsync(new Empty());
            // The reply's message objects are returned as their interfaces. An unset message field
            // in the reply comes back as null.
            return (reply.IsActive, reply.AuthUrl, reply.AccountInfo, reply.DeviceInfo);
        }

        public async Task Start()
        {
            await _client.StartAsync(new Empty());
        }

        public async Task Stop()
        {
            await _client.StopAsync(new Empty());
        }
    }
}
