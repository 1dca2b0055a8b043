using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip
{
    /// <summary>
    /// The slot's info button and its tooltip (used by the MAAS machines' modules and builders, 417, 442, 450),
    /// whose tooltip has a close button of its own (the id they hand in): its press closes the tooltip. The info button
    /// is the one 421's module names ("btn_info").
    /// </summary>
    public class InfoTooltipWithButtonCloseComponent : InfoTooltipComponent
    {
        private const string InfoButtonId = "btn_info";

        private readonly string _closeButtonId;
        private AbstractButtonNode _closeButton;

        public InfoTooltipWithButtonCloseComponent(ITouchAreaProvider touchAreaProvider, IEventAggregator eventAggregator,
            string closeButtonId)
            : base(touchAreaProvider, InfoButtonId)
        {
            _closeButtonId = closeButtonId;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _closeButton = _tooltipNode?.FindById<AbstractButtonNode>(_closeButtonId);
        }

        protected override void OnTooltipCreated()
        {
            if (_closeButton != null)
                _closeButton.Clicked += OnCloseClicked;
        }

        public override void Unsubscribe()
        {
            if (_closeButton != null)
                _closeButton.Clicked -= OnCloseClicked;
            base.Unsubscribe();
        }

        private void OnCloseClicked() => _tooltip?.Close();
    }
}
