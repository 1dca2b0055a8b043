using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components.JackpotTooltip
{
    /// <summary>
    /// The jackpot button of the slot scene and the tooltip it shows: the button's press shows the tooltip, and it shows
    /// once as the slot starts where the machine's condition holds.
    /// </summary>
    public class JackpotTooltipComponent : EnvironmentComponent
    {
        private readonly string _buttonId;
        protected GameComponent _button;
        protected GameComponent _scene;
        protected JackpotTooltip _tooltip;
        private bool _isEnabled = true;

        public JackpotTooltipComponent(string buttonId)
        {
            _buttonId = buttonId;
        }

        /// <summary>The button's node in the slot scene.</summary>
        protected virtual string ButtonId => _buttonId;

        /// <summary>The tooltip's node in the slot scene.</summary>
        protected virtual string TooltipId => "tooltip";

        /// <summary>Whether the tooltip shows as the slot starts.</summary>
        protected virtual bool ShowOnStartCondition => true;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _button = context.Scene.BfSearch<GameComponent>(ButtonId);
            _scene = context.Scene.BfSearch<GameComponent>(TooltipId);
        }

        public override void Initialize()
        {
            _tooltip = CreateTooltip(_button, _scene);
            _button.SubscribeOnClicked(OnButtonClicked);
        }

        public override void OnSlotStarted()
        {
            if (ShowOnStartCondition)
            {
                _tooltip.ShowTooltip();
            }
        }

        protected virtual JackpotTooltip CreateTooltip(GameComponent button, GameComponent tooltip)
        {
            return new JackpotTooltip(Game, button, tooltip, MachineEnvironment.CheatArea);
        }

        public override void Unsubscribe()
        {
            _button?.UnsubscribeOnClicked(OnButtonClicked);
            _tooltip?.Close();
        }

        /// <summary>The button shows the tooltip again (the machines call it as the reels come to rest).</summary>
        protected void EnableTooltip()
        {
            _isEnabled = true;
        }

        /// <summary>The button shows no tooltip and a shown one closes (while the reels spin).</summary>
        protected void DisableTooltip()
        {
            _isEnabled = false;
            _tooltip?.Close();
        }

        private void OnButtonClicked()
        {
            if (_isEnabled)
            {
                _tooltip.ShowTooltip();
            }
        }
    }
}
