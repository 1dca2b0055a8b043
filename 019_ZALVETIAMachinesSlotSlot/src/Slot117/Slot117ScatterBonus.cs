using System.Threading;
using System.Threading.Tasks;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    /// <summary>
    /// Machine 117's wheel of fortune, which its scatter selector plays: Init makes the wheel's popup, scaled as the
    /// slot, and completes its completion source; Show puts it over the game; Run asks the server for the scatter's
    /// choice, spins the wheel onto that choice's sector, counted on from the wheel's offset (modulo its sectors: a
    /// reading of the builder's sector count and offset), closes it and gives the chosen info and prize.
    /// </summary>
    internal class Slot117ScatterBonus : SlotBonus
    {
        /// <summary>The wheel's scene (an invented path, beside 117's other popups).</summary>
        private const string WheelPopupPath = "slot/popups/wheel/scene.object";

        private readonly int _sectorsCount;
        private readonly int _offset;
        private Slot117WheelPopup _popup;
        private TaskCompletionSource<bool> _closed;

        /// <summary>The footer is the one the slot's wins go to (the selector pays the result).</summary>
        public Slot117ScatterBonus(IEventAggregator eventAggregator, int sectorsCount, int offset, FooterComponent footer)
            : base(eventAggregator)
        {
            _sectorsCount = sectorsCount;
            _offset = offset;
        }

        /// <summary>Completed once the wheel is made.</summary>
        public TaskCompletionSource<bool> TaskCompletionSource { get; private set; } = new TaskCompletionSource<bool>();

        public async Task Init(GameFeatureManager betManager, Vector2D scale)
        {
            TaskCompletionSource = new TaskCompletionSource<bool>();
            _popup = await UiControlFactory.CreateAndInitializeAsync<Slot117WheelPopup>(WheelPopupPath);
            _popup.TransformModel.Scale = scale;
            _popup.SetWheel(_game.FramePulse, _sectorsCount);
            TaskCompletionSource.TrySetResult(true);
        }

        /// <summary>Puts the wheel over the game and tells it is shown.</summary>
        public Task Show(TaskCompletionSource<bool> shown, CancellationTokenSource cancellationTokenSource)
        {
            _closed = new TaskCompletionSource<bool>();
            _popup.OnClosed += result => _closed.TrySetResult(result);
            _eventAggregator.SendMessage(new SlotEvents.ShowNormalEvent(_popup, _closed, true));
            _popup.Open();
            shown.TrySetResult(true);
            return Task.CompletedTask;
        }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            var response = await MinigameRequestor.SendScatterRequestAsync();
            await _popup.RotateAsync((response.Choose + _offset) % _sectorsCount);
            _popup.Close(true);
            await _closed.Task;
            return new SlotBonusResult
            {
                ScatterInfo = response.ScatterInfos[response.Choose],
                ProgressivePrize = response.ProgressivePrize,
            };
        }
    }
}
