/*
 * Adds an extra-multiplier display to the shared jackpot popup. After base initialization,
 * InitializeComponents finds a text node and a control node by scene id. SetAdditionalMultiplier
 * writes the value into that text, and EnableAdditionalMultiplier drives the control's state
 * machine. AnimateNewTextAsync counts the win label up to a new amount on the frame pulse. Each
 * method checks its node for null and does nothing when the node is missing.
 */
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Utils;
using ZALVETIA.Common.UI.UserInterface.Popups.Jackpot;
using Evtero.Ext;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions.Interval;


namespace ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot
{
    public class Slot451JackpotPopup : JackpotPopup
    {
        private AbstractTextRendererNode _customText;
        private ControlNode _additionalMultiplier;
        
        public Slot451JackpotPopup(ContainerNode node) : base(node)
        {
            
        }
        
        protected override void InitializeComponents()
        {
            base.InitializeComponents();

            // These lookups run after base.InitializeComponents, so the base popup's own
            // components are already resolved when they run.
            _customText = _sceneObject.FindById<AbstractTextRendererNode>("multiplier_text");
            _additionalMultiplier = _sceneObject.FindById<ControlNode>("multiplier_dynamic");
        }
        
        /// <summary>
        /// The int parameter customText is shown with an x before it. For example, 3 becomes "x3".
        /// Nothing happens if multiplier_text was not found.
        /// </summary>
        public void SetAdditionalMultiplier(int customText)
        {
            if (_customText != null)
            {
                _customText.TextRenderer.Text = $"x{customText}";
            }
        }
        
        public void EnableAdditionalMultiplier(bool isEnabled)
        {
            // When isEnabled is true the event posted is "play"; otherwise it is "hide". If
            // multiplier_dynamic is null, nothing is posted.
            _additionalMultiplier?.PostStateMachineEvent(isEnabled ? "play" : "hide");
        }
        
        public Task AnimateNewTextAsync(long winAmount, int duration, CancellationToken token)
        {
            // With no win text field, the method returns a completed task, so callers can always
            // await it.
            if (JackpotWinTextField == null)
                return Task.CompletedTask;
            
            // The count-up action targets winAmount over the given duration. The duration is
            // passed through unchanged.
            var countUp = ActionHelpers.GetAnimateTextLabelDigitAction(JackpotWinTextField, winAmount, duration);
            
            return FramePulse.StartActionAsync(countUp, token);
        }
    }
}
