using System;
using System.Threading;
using ZALVETIA.Common.UserInterface;

namespace Slots.Common.StagesBase
{
    /// <summary>
    /// A machine's stage, as its popups and controllers take it: the host's screen that shows the machine (its plugin
    /// screen), and a cancellation that ends when the machine closes (its scope is disposed).
    /// </summary>
    public class MachineStageHolder : IStageHolder, IStage, IDisposable
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public MachineStageHolder(IViewContext screen)
        {
            Screen = screen;
        }

        public IStage CurrentStage => this;

        public IViewContext Screen { get; }

        public CancellationToken StageCancellationToken => _cancellation.Token;

        public void Dispose()
        {
            _cancellation.Cancel();
            _cancellation.Dispose();
        }
    }
}
