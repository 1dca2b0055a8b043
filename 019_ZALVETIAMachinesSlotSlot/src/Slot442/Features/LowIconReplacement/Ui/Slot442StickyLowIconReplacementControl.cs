/*
 * Overlay control placed over a low icon during replacement; its one action posts a show event
 * whose name is built from an integer and waits on it.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.LowIconReplacement.Ui
	{
	
		#region Using Directives

		using Evtero;
		using Evtero.Actions.Interval;
		using Evtero.Scene.V3;
		using Evtero.Ext;
		using Slots.Common.Scene.Resources;
		using Slots.Common.Scene.Resources.Slot;
		using Slots.Common.Screen;

		#endregion

		[NotUniquePerMoment(30)]
		[DynamicSlotResource("slot/sticky_wild/low_replace.object")]
		public class Slot442StickyLowIconReplacementControl : UiControl
		{
			#region Constants
		
			private const string ShowStatePattern = "show_{0}";
		
			private const int LowToHighShowAnimationDelay = 1000;

			#endregion

			#region Fields

			private ControlNode _internalStatesNode;
		
			#endregion

			#region Constructors and Destructors
		
			public Slot442StickyLowIconReplacementControl(AbstractNode rootNode) : base(rootNode)
			{
			}

			#endregion
		
			#region Public Methods and Operators
			
			/// <inheritdoc />
			protected override void InitializeComponents()
			{
				base.InitializeComponents();
				// The as-cast leaves the field null when the loaded scene object is not a
				// ControlNode, and ShowAction uses this field.
				_internalStatesNode = _sceneObject as ControlNode;
			}

			public AbstractIntervalAction ShowAction(int line)
			{
				// The argument fills the event name, so 7 gives "show_7". The controller passes
				// the replacement icon id here, and LowToHighShowAnimationDelay goes in as the
				// second argument.
				return _internalStatesNode.PostStateMachineEventAndWait(string.Format(ShowStatePattern, line), LowToHighShowAnimationDelay);
			}

			#endregion
		}
}
