/*
 * Lights a per-reel indicator whenever a stopped reel's visible symbols contain the configured
 * icon id, and turns every indicator off when the scatter state is entered or an Accelerate
 * message arrives. Initialize builds the indicator list in reel order, so OnReelStopped can index
 * it directly by reel index; it must therefore run before any reel stops. The _needToHide flag is
 * shared by the show and hide paths, so hiding does nothing unless at least one indicator was lit
 * since the last hide.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;
using Evtero.Scene.V2;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Jackpot
{
    internal class Slot177IconOnReelComponent : ListenerSlotComponent, Slots.Common.IListener<Accelerate>
    {
        private IList<SceneObject> _iconIndicators;
        private readonly string _iconTemplate;
        private readonly int _iconId;
        private bool _needToHide;

        public Slot177IconOnReelComponent(int iconId, string iconTemplate = "jp_icon_{0}")
        {
            _iconId = iconId;
            _iconTemplate = iconTemplate;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.ReelEngine.ReelStoped += OnReelStopped;
            GameStateMachine.Scatter.Entered += ScatterOnEntered;
        }

        public override void Unsubscribe()
        {
            // Only the state machine subscription is guarded against null; the reel engine is
            // assumed to still exist here.
            if (GameStateMachine != null)
            {
                GameStateMachine.Scatter.Entered -= ScatterOnEntered;
            }
            MachineEnvironment.ReelEngine.ReelStoped -= OnReelStopped;
            base.Unsubscribe();
        }

        public override void Initialize()
        {
            _iconIndicators = new List<SceneObject>();
            for (var index = 0; index < MachineEnvironment.ReelConfig.ReelCount; index++)
            {
                // With the default template, reel 2 resolves to the scene id "jp_icon_2".
                var naming = string.Format(_iconTemplate, index);
                _iconIndicators.Add(MachineEnvironment.SlotScene.FindById<SceneObject>(naming));
            }
        }

        private void OnReelStopped(int reelIndex)
        {
            // Reads the visible symbols of the current stop response for just this reel.
            if (GameStateMachine.Stop.CurrentResponse.ViewReels[reelIndex].Contains(_iconId))
            {
                _iconIndicators[reelIndex].PostStateMachineEvent("on");
                _needToHide = true;
            }
        }

        private void ScatterOnEntered()
        {
            HidePlatinumIcons();
        }

        public void Handle(Accelerate message)
        {
            HidePlatinumIcons();
        }

        private void HidePlatinumIcons()
        {
            if (_needToHide)
            {
                // Every indicator receives "off", not only the ones that were lit.
                foreach (var iconIndicator in _iconIndicators)
                {
                    iconIndicator.PostStateMachineEvent("off");
                }

                _needToHide = false;
            }
        }
    }
}
