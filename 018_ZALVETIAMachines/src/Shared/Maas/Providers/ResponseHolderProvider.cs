using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// The spin responses the generic game state machine holds (its response holder's current and previous), as the
    /// MAAS machines' parts read the last spin.
    /// </summary>
    public class ResponseHolderProvider<TResponse> : IResponseProvider<TResponse> where TResponse : SpinResponse
    {
        private readonly ResponseHolder<TResponse> _holder;

        public ResponseHolderProvider(ResponseHolder<TResponse> holder)
        {
            _holder = holder;
        }

        public TResponse Current => _holder.CurrentResponse;

        public TResponse Previous => _holder.PreviousResponse;
    }
}
