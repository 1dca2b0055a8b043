using System.Threading;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Wheel
{
    /// <summary>
    /// Plays the wheel's game when a spin's answer ends on the bonus (its next route the wheel's), once the machine is
    /// idle again (once an answer); the runners' launcher waits for it.
    /// </summary>
    public class Slot369WheelComponent : SlotComponent, IRunnerComponent
    {
        private readonly Slot369WheelGameProcessor _processor;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private object _played;

        public Slot369WheelComponent(Slot369WheelGameProcessor processor)
        {
            _processor = processor;
        }

        public async void Run(Awaiter<bool> awaiter = null)
        {
            if (LastResponse == null || !LastResponse.IsBonus || _played == LastResponse)
            {
                return;
            }

            _played = LastResponse;

            awaiter?.AddRef();
            try
            {
                await _processor.PlayAsync(_cancellation.Token);
            }
            finally
            {
                awaiter?.Release();
            }
        }

        public override void Deinitialize()
        {
            _cancellation.Cancel();
            base.Deinitialize();
        }
    }
}
