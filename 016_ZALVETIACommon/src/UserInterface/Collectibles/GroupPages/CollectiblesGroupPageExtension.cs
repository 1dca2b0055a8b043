/*
 * Background extension page loaded from a dynamic scene resource path that sends init, show and
 * hide events to its bgStates node. It overrides ShowAsync to post the show event and return a
 * task the caller can await, while BgStates_Show sends the same event without returning anything
 * to wait on.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Images;
using Slots.Common.Scene.Resources;
using System.Threading.Tasks;
using Slots.Common.Screen;
using Evtero.Scene.V3.Widgets;
using Evtero.Components;

namespace ZALVETIA.Common.UserInterface.Collectibles.GroupPages
{
    [DynamicSceneResource("Collectibles/GroupPages/groupPageExtension{1}.object")]
    public class CollectiblesGroupPageExtension : CollectiblesGroupBackground
	{
        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string Hide = "hide";
        }

        protected ControlNode _bgStates;

        public CollectiblesGroupPageExtension(AbstractNode node) : base(node)
        {
        }

        /// <summary>
        /// Returns the task from PostStateMachineEventAsync so callers awaiting ShowAsync wait on
        /// the show event. It needs _bgStates to have been set by InitializeComponents.
        /// </summary>
        public override Task ShowAsync()
        {
            return this._bgStates.PostStateMachineEventAsync(States.Show);
        }
        
        public void BgStates_Init()
        {
            this._bgStates.StateMachine.SendEvent(States.Init);
        }

        public void BgStates_Show()
        {
            this._bgStates.StateMachine.SendEvent(States.Show);
        }

        public void BgStates_Hide()
        {
            this._bgStates.StateMachine.SendEvent(States.Hide);
        }

        protected override void InitializeComponents()
        {
            // Finds bgStates before the base initializes. ShowAsync and the BgStates methods all
            // use this field.
            this._bgStates = this._sceneObject.FindById<ControlNode>("bgStates");

            base.InitializeComponents();
        }
    }
}
