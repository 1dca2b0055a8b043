/*
 * Shows a multiplier popup that cycles through decoy multiplier values before landing on the
 * winning one. InitializeComponents finds the "multiplier" and "effects" controls, puts a fade
 * behind the content and posts "default". GetAnim builds the whole sequence from FakeValues and
 * WinValue, so both must be set before it is called; a null FakeValues throws in the loop. For
 * example, FakeValues {2, 5} and WinValue 10 give x2, hide, x5, hide, then x10_win with the win
 * effect.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    using Evtero.Ext.Scene;
    using Evtero.Scene.V2ToV3Migration;
    using System.Collections.Generic;

    using ZALVETIA.Common.UI.UserInterface.Popups;
    using ZALVETIA.Machines.Slot.SlotCommon;

    using Evtero;
    using Evtero.Actions.Interval;
    using Evtero.Ext;
    using Evtero.Scene.V3;

    using Slots.Common.Scene.Resources.Slot;
    using Slots.Common.Utils.Machines;

    [SlotResource("slot/popups/multiplier/scene.object")]
    internal class Slot212MultiplierPopup : PopupV3Layout<Unit>
    {
        /// <summary>
        /// Formatted with a multiplier value to give the state name posted to the multiplier
        /// control, e.g. 5 gives "x5".
        /// </summary>
        private const string MultiplierPattern = "x{0}";
        private const string WinPattern = "x{0}_win";
        private const string EffectDefaultStateName = "show_effect";
        private const string EffectWinStateName = "show_effect_win";

        private ControlNode _multiplierComponent;
        private ControlNode _effectComponent;
        private FadeWidgetNode _fade;

        public SceneObject2Node BridgeNode { get; private set; }

        public IList<int> FakeValues { get; set; }

        public int WinValue { get; set; }

        public Slot212MultiplierPopup(ContainerNode node) 
            : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            // The fade has draw order 0, and the scene object's first child is then given one
            // higher, so the content draws above the fade that is added beside it.
            this._fade = new FadeWidgetNode(this.Game, 0.8f) { DrawOrder = 0 };

            this._multiplierComponent = this._sceneObject.FindById<ControlNode>("multiplier");
            this._effectComponent = this._sceneObject.FindById<ControlNode>("effects");
            
            // Dispose detaches this bridge from whatever parent it was added to; the
            // null-conditional makes this a no-op if it was never attached.
            BridgeNode = new SceneObject2Node(Game, this);
            
            ((ContainerNode)this._sceneObject).GetFirstChild<AbstractNode>().DrawOrder = this._fade.DrawOrder + 1;
            ((ContainerNode)this._sceneObject).AddChild(this._fade);

            this.Reset();
        }

        public void Reset()
        {
            this._sceneObject.PostStateMachineEvent("default");
        }

        /// <summary>
        /// Each decoy step ends with the effect's "hide" state, so the next value's effect starts
        /// from hidden; only the final win step leaves its effect showing.
        /// </summary>
        public AbstractIntervalAction GetAnim()
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            foreach (var multiplier in this.FakeValues)
            {
                actions.Add(new SequenceInterval(
                        GetOneIterationAnim(EffectDefaultStateName, string.Format(MultiplierPattern, multiplier)),
                        this._effectComponent.PostStateMachineEventAndWait("hide", 0f)));
            }

            actions.Add(GetOneIterationAnim(EffectWinStateName, string.Format(WinPattern, this.WinValue)));

            return new SequenceInterval(actions);
        }

        /// <summary>
        /// Posts the effect state and the multiplier state in parallel, and the step finishes when
        /// both state machine waits have ended.
        /// </summary>
        private ParallelInterval GetOneIterationAnim(string effectStateName, string multiplierStateName)
        {
            return new ParallelInterval(
                this._effectComponent.PostStateMachineEventAndWait(effectStateName, 0f),
                this._multiplierComponent.PostStateMachineEventAndWait(multiplierStateName, 0f));
        }

        protected override void Dispose(bool disposing)
        {
            this.BridgeNode.Parent?.RemoveChild(this.BridgeNode);
            _fade.Dispose();

            base.Dispose(disposing);
        }
    }
}
