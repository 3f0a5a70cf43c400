using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using LanreRelClient.Common.GrpcContracts;

namespace EarnStandIn
{
    /// <summary>
    /// Stand-in for the local Earn service: serves the client's own contract over EarnState.
    /// </summary>
    public class EarnServiceStandIn : EarnService.EarnServiceBase
    {
        private readonly EarnState _state;

        public EarnServiceStandIn(EarnState state)
        {
            _state = state;
        }

        public override Task<BoolValue> Login(LoginRequest request, ServerCallContext context)
        {
            return Task.FromResult(new BoolValue { Value = request.Email.Length == 0 ? _state.IsLinked : _state.SignIn(request.Email, request.Password) });
        }

        public override Task<Empty> Logout(Empty request, ServerCallContext context)
        {
            _state.Unlink();
            return Task.FromResult(new Empty());
        }

        public override Task<StatusReply> GetStatus(Empty request, ServerCallContext context)
        {
            return Task.FromResult(_state.Status());
        }

        public override Task<Empty> Start(Empty request, ServerCallContext context)
        {
            return SetEarning(true);
        }

        public override Task<Empty> Stop(Empty request, ServerCallContext context)
        {
            return SetEarning(false);
        }

        private Task<Empty> SetEarning(bool earning)
        {
            if (!_state.SetEarning(earning))
            {
                throw new RpcException(new Status(StatusCode.PermissionDenied, "No account is linked to this device."));
            }
            return Task.FromResult(new Empty());
        }
    }
}
