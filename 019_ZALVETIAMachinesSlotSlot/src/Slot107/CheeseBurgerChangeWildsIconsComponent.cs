using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot107
{
    /// <summary>
    /// 107's wilds change as they land (its builder adds it after its free spins' icon stop component, which
    /// listens to the engines' reels the same way): when a reel of an engine stops, each wild icon on it plays its
    /// "change" animation (the name is invented: no file gives it).
    /// </summary>
    internal class CheeseBurgerChangeWildsIconsComponent : SlotComponent
    {
        private const string ChangeAnimation = "change";

        private MultiEngineMachineEnvironment _multiEnvironment;
        private HashSet<int> _wildIcons;

        public override void Initialize()
        {
            _multiEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _wildIcons = new HashSet<int>(MachineEnvironment.SlotParams.WildIcons.Select(icon => icon.IconIndex));
            _multiEnvironment.MultiReelEngines.ReelStopped += OnReelStopped;
        }

        public override void Unsubscribe()
        {
            if (_multiEnvironment?.MultiReelEngines != null)
                _multiEnvironment.MultiReelEngines.ReelStopped -= OnReelStopped;
        }

        private void OnReelStopped(EngineInfo engineInfo, int reelIndex)
        {
            var engine = engineInfo.Engine;
            for (var row = 0; row < engine.ReelConfig.LineCount; row++)
            {
                var entity = engine.GetStopedEntity(reelIndex, row);
                if (entity != null && _wildIcons.Contains(engine.GetStopedIconIndex(reelIndex, row)))
                    engine.StartAnimation(entity, ChangeAnimation);
            }
        }
    }
}
