using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.SuperWheelMeter
{
    /// <summary>
    /// The super wheel's meter: its node shows the milestone the answers give (its idle state for it as the game starts,
    /// its state for it as a spin moves it on, then the win's once it reaches the win's), each state the milestone's
    /// value moved by the config's offset; the step's and the win's animations are waited for.
    /// </summary>
    public class Slot450MilestoneController
    {
        private readonly Slot450SuperWheelMeterConfig _config;
        private readonly Slot450MilestoneProvider _milestoneProvider;
        private readonly IFramePulse _framePulse;
        private readonly Lazy<ControlNode> _meter;
        private int _shown = -1;

        public Slot450MilestoneController(ISlotSceneProvider slotSceneProvider, Slot450MainConfig config, Slot450MilestoneProvider milestoneProvider,
            IFramePulse framePulse)
        {
            _config = config.SuperWheelMeterConfig;
            _milestoneProvider = milestoneProvider;
            _framePulse = framePulse;
            _meter = new Lazy<ControlNode>(() => _config.MeterNodeId == null ? null : slotSceneProvider.SlotScene.BfSearch<ControlNode>(_config.MeterNodeId));
        }

        public void Init()
        {
            _shown = _milestoneProvider.GetCurrentMilestoneValue();
            Post(_config.MilestoneIdlePattern, _shown);
        }

        public async Task UpdateAsync(CancellationToken token)
        {
            var value = _milestoneProvider.GetCurrentMilestoneValue();
            if (value == _shown)
            {
                return;
            }

            _shown = value;
            Post(_config.MilestoneStatePattern, value);
            await GameTimer.Wait(_config.StepAnimationDuration, _framePulse, token);
            if (value == _config.MilestoneWinStateId)
            {
                Post(_config.MilestoneStatePattern, _config.MilestoneWinStateId);
                await GameTimer.Wait(_config.WinAnimationDuration, _framePulse, token);
            }
        }

        private void Post(string pattern, int value)
        {
            if (pattern != null)
            {
                _meter.Value?.PostStateMachineEvent(string.Format(pattern, value + _config.MilestoneIndexIntegrationOffset));
            }
        }
    }
}
