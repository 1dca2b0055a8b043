using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip
{
    /// <summary>
    /// An info button of the slot scene (newer version) and the tooltip it shows: the button's press shows the tooltip,
    /// and it shows once as the slot starts where the machine's condition holds.
    /// </summary>
    public class InfoTooltipComponent : EnvironmentComponent
    {
        private readonly string _buttonId;
        protected AbstractButtonNode _button;
        protected ControlNode _tooltipNode;
        protected InfoTooltip _tooltip;

        public InfoTooltipComponent(ITouchAreaProvider touchAreaProvider, string buttonId)
        {
            TouchAreaProvider = touchAreaProvider;
            _buttonId = buttonId;
        }

        /// <summary>The reels' touch area, which takes no touches while the tooltip shows.</summary>
        protected ITouchAreaProvider TouchAreaProvider { get; }

        /// <summary>The tooltip's node in the slot scene.</summary>
        protected virtual string TooltipId => "tooltip";

        /// <summary>Whether the tooltip shows as the slot starts.</summary>
        protected virtual bool ShowOnStartCondition => true;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _button = context.Scene.FindById<AbstractButtonNode>(_buttonId);
            _tooltipNode = context.Scene.FindById<ControlNode>(TooltipId);
        }

        /// <summary>The tooltip made as the game initializes its components (the game calls Initialize).</summary>
        public override void Initialize()
        {
            base.Initialize();
            _ = CreateAsync();
        }

        private async Task CreateAsync()
        {
            _tooltip = await CreateTooltipAsync(_button, _tooltipNode);
            _button.Clicked += OnButtonClicked;
            OnTooltipCreated();
        }

        /// <summary>Once the tooltip is made.</summary>
        protected virtual void OnTooltipCreated()
        {
        }

        public override void OnSlotStarted()
        {
            if (ShowOnStartCondition)
            {
                _tooltip?.ShowTooltip();
            }
        }

        protected virtual Task<InfoTooltip> CreateTooltipAsync(AbstractButtonNode button, ControlNode tooltip)
        {
            return Task.FromResult(new InfoTooltip(Game, button, tooltip, TouchAreaProvider.TouchArea));
        }

        public override void Unsubscribe()
        {
            if (_button != null)
            {
                _button.Clicked -= OnButtonClicked;
            }
            _tooltip?.Close();
        }

        private void OnButtonClicked()
        {
            _tooltip.ShowTooltip();
        }
    }
}
