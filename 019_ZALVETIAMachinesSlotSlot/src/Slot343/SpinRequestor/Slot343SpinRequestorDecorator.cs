/*
 * Passes DoRequest straight to the wrapped Slot343SpinRequestor. Callers get only the
 * ISpinRequestor interface, not its Handle or Dispose.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.SpinRequestor
{
    public class Slot343SpinRequestorDecorator : ISpinRequestor<SpinResponse>
    {
        private readonly Slot343SpinRequestor _spinRequestor;

        public Slot343SpinRequestorDecorator(Slot343SpinRequestor spinRequestor)
        {
            _spinRequestor = spinRequestor;
        }
        
        public Task<SpinResponse> DoRequest()
        {
            return _spinRequestor.DoRequest();
        }
    }
}
