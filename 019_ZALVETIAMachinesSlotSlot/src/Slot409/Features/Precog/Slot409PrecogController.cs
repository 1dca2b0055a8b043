using ZALVETIA.Machines.Shared.Slot.Precog;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.Precog
{
    /// <summary>
    /// The precog shown before the reels stop: the machines' precog animation.
    /// </summary>
    public class Slot409PrecogController
    {
        private readonly IPrecogAnimationProvider _precogAnimationProvider;

        public Slot409PrecogController(IPrecogAnimationProvider precogAnimationProvider)
        {
            _precogAnimationProvider = precogAnimationProvider;
        }

        public AbstractIntervalAction GetShowAction() => _precogAnimationProvider.GetAction();
    }
}
