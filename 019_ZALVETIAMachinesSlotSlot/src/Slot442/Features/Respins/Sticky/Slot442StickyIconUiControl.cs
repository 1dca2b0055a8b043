/*
 * Sticky credit icon for respins that also acts as a movable icon, exposing itself as its node
 * along with a settable grid position. Every method posts a named event to the control's internal
 * state machine. The Set methods post and return at once, while the Action methods return interval
 * actions that wait on the event, so callers can chain them. SetCreditValue writes the displayed
 * amount separately, and CurrentState is only stored here; this class never reads it.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky
{
		#region Using Directives

	using ZALVETIA.Machines.Shared.Slot;
	using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
	using Evtero;
	using Evtero.Actions.Interval;
	using Evtero.Ext;
	using Evtero.Scene.V3;
	using Slots.Common.Scene.Resources;
	using Slots.Common.Scene.Resources.Slot;
	using Slots.Common.Screen;
	using Slots.Common.Utils;
	
	#endregion
	
	[NotUniquePerMoment(30)]
	[DynamicSlotResource("slot/sticky_credit/scene.object")]
	public class Slot442StickyIconUiControl : UiControl, IMovableIcon
	{
		#region Constants

		/// <summary>
		/// Id of the text node inside the internal state node that shows the credit amount.
		/// </summary>
		private const string CoinValue = "coin_txt";
		private const string StaticState = "static";
		private const string GoldStaticState = "gold_static";
		private const string PlusStaticState = "plus_static";
		private const string PlusAwardState = "plus_award";
		private const string LinkAnimation = "link";
		private const string LinkStaticState = "link_static";
		private const string UpgradeState = "upgrade";
		private const string LandingState = "landing";
		private const string GoldLandingState = "gold_landing";
		private const string LinkLandingState = "link_landing";
		private const string GoldUpgradeState = "gold_upgrade";
		/// <summary>
		/// Direction-based event names: for a direction string "up" these give "upgrade_up",
		/// "gold_upgrade_up" and "link_upgrade_up".
		/// </summary>
		private const string UpgradeSurroundingPattern = "upgrade_{0}";
		private const string GoldUpgradeSurroundingPattern = "gold_upgrade_{0}";
		private const string LinkedUpgradeSurroundingPattern = "link_upgrade_{0}";

		#endregion

		#region Fields

		private ControlNode _internalStatesNode;

		#endregion

		#region Constructors and Destructors

		public Slot442StickyIconUiControl(AbstractNode rootNode)
			: base(rootNode)
		{
		}

		#endregion

		#region Public Methods and Operators
		
		protected override void InitializeComponents()
		{
			base.InitializeComponents();
			// The as-cast leaves the field null when the scene object is not a ControlNode, and
			// every method below goes through this field.
			_internalStatesNode = _sceneObject as ControlNode;
		}

		#endregion

		#region IMovableIcon implementation

		/// <inheritdoc />
		public AbstractNode Node
		{
			// Returns the control itself, so moving this node moves the whole icon.
			get { return this; }
		}

		/// <inheritdoc />
		public Point CurrentPosition { get; set; }
		#endregion

		#region InternalState

		public Slot442StickyIconDefaultState CurrentState { get; set; }

		public void SetStatic()
		{
			// The Set methods post the event without waiting for any animation, so they give no
			// completion point to chain on.
			_internalStatesNode.PostStateMachineEvent(StaticState);
		}
		public void SetGoldStatic()
		{
			_internalStatesNode.PostStateMachineEvent(GoldStaticState);
		}
		public void SetPlusStatic()
		{
			_internalStatesNode.PostStateMachineEvent(PlusStaticState);
		}
		
		public void SetCreditValue(long value)
		{
			// The text node is looked up on every call, and the value passes through
			// ToShortenedString with argument 3 before it is displayed.
			_internalStatesNode
				.FindById<BitmapTextNode>(CoinValue)
				.TextRenderer.Text = value.ToShortenedString(3);
		}
		
		public AbstractIntervalAction LinkAction(bool playAnimation)
		{
			// true plays the link animation and false goes straight to the link static state;
			// either way the returned action waits on the state machine.
			return _internalStatesNode.PostStateMachineEventAndWait(playAnimation ? LinkAnimation : LinkStaticState);
		}

		public AbstractIntervalAction UpgradeAction()
		{
			return _internalStatesNode.PostStateMachineEventAndWait(UpgradeState);
		}
		public AbstractIntervalAction GoldUpgradeAction()
		{
			return _internalStatesNode.PostStateMachineEventAndWait(GoldUpgradeState);
		}
		
		public AbstractIntervalAction SurroundingUpgradeCreditAction(string direction)
		{
			// The direction is inserted into the event name unchanged, so it has to match a state
			// name defined in the scene.
			return _internalStatesNode.PostStateMachineEventAndWait(string.Format(UpgradeSurroundingPattern, direction));
		}
		public AbstractIntervalAction SurroundingUpgradeGoldCreditAction(string direction)
		{
			return _internalStatesNode.PostStateMachineEventAndWait(string.Format(GoldUpgradeSurroundingPattern, direction));
		}
		public AbstractIntervalAction SurroundingUpgradeLinkedCreditAction(string direction)
		{
			return _internalStatesNode.PostStateMachineEventAndWait(string.Format(LinkedUpgradeSurroundingPattern, direction));
		}

		public AbstractIntervalAction PlusAwardAction()
		{
			return _internalStatesNode.PostStateMachineEventAndWait(PlusAwardState);
		}

		/// <summary>
		/// The three landing actions differ only in the event they post: plain, gold and link.
		/// </summary>
		public AbstractIntervalAction LandingAction()
		{
			return _internalStatesNode.PostStateMachineEventAndWait(LandingState);
		}
		
		public AbstractIntervalAction GoldLandingAction()
		{
			return _internalStatesNode.PostStateMachineEventAndWait(GoldLandingState);
		}

		public AbstractIntervalAction LinkLandingAction()
		{
			return _internalStatesNode.PostStateMachineEventAndWait(LinkLandingState);
		}

		#endregion
	}
}
