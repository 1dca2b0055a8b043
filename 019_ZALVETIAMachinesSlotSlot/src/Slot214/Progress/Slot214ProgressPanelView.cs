using Slots.Common;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Progress
{
    /// <summary>
    /// One of machine 214's progress panels' view: the panel "progress_panel_{slot}_{index}" (invented, in the form of
    /// its info panel's "info_panel_{slot}"), its nodes named by the machine's config.
    /// </summary>
    internal class Slot214ProgressPanelView : ProgressPanelView
    {
        private readonly Slot214Config _config;

        public Slot214ProgressPanelView(IEventAggregator eventAggregator, Slot214Config config, int slotId, int index)
            : base(eventAggregator)
        {
            _config = config;
            WithName($"progress_panel_{slotId}_{index}");
        }

        protected override string PrizeName => _config.PrizeName;

        protected override string CoinsTextName => _config.CoinsTextName;

        protected override string ValueTextName => _config.ValueTextName;

        protected override string ValueIconName => _config.ValueIconName;
    }
}
