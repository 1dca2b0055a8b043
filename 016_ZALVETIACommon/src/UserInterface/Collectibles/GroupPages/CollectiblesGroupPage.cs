/*
 * Background page for a collectibles group, loaded from a dynamic scene resource path with a
 * placeholder, that sends init, show and hide events to its single bgStates node. It does not
 * override ShowAsync, so awaiting ShowAsync on it completes at once, unlike the page extension.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Images;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3.Widgets;
using Evtero.Components;
using Evtero.Ext;
using Core;
using ZALVETIA.Common.Model.Collectibles.Models;
using Slots.Common.Helpers;

namespace ZALVETIA.Common.UserInterface.Collectibles.GroupPages
{
    [DynamicSceneResource("Collectibles/GroupPages/groupPage{1}.object")]
    public class CollectiblesGroupPage : CollectiblesGroupBackground
	{
        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string Hide = "hide";
        }

        protected ControlNode _bgStates;
        
        public CollectiblesGroupPage(AbstractNode node) : base(node)
        {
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

		/// <summary>
		/// Finds bgStates before the base initializes. Every BgStates method assumes this lookup
		/// succeeded.
		/// </summary>
		protected override void InitializeComponents()
		{
			this._bgStates = this._sceneObject.FindById<ControlNode>("bgStates");

			base.InitializeComponents();
		}
	}
}
