/*
 * Binds a collectibles album page to five item groups in its scene object and drives their
 * animations through state machine events. InitializeComponents resolves every child node by id.
 * It finds the itemsAnim root first, then groups 0 to 4 under it, then each group's button,
 * indicators and text labels under those. OnInitialize then copies these nodes into the base
 * class's per-group lists in index order 0 to 4 before handing over to the base. The remaining
 * methods each send one named event from States to one node's state machine; ItemsShow and
 * ItemsHideAsync also return the task of the posted event.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using System.Collections.Generic;

namespace ZALVETIA.Common.UserInterface.Collectibles.AlbumPages
{
	[ SceneResource("Collectibles/Album/albumPage2.object") ]
	public class CollectiblesThirdAlbumPage : CollectiblesAlbumPageBase
	{
		#region Children

		/// <summary>
		/// Root animation node. All five group containers are looked up beneath it, and the Show,
		/// Hide and Hidden events for the whole item set go to its state machine.
		/// </summary>
		protected ControlNode _itemsAnim;
		protected ContainerNode _group4;
		protected ContainerNode _group3;
		protected ContainerNode _group2;
		protected ContainerNode _group1;
		/// <summary>
		/// The group containers serve only as search scopes in InitializeComponents, since every
		/// group reuses the same child ids such as groupPageButton.
		/// </summary>
		protected ContainerNode _group0;
		/// <summary>
		/// The group number in each field name matches the index the node gets in the base lists
		/// built by OnInitialize, so group0 is index 0 and group4 is index 4.
		/// </summary>
		protected ButtonNode _group4groupPageButton;
		protected ButtonNode _group3groupPageButton;
		protected ButtonNode _group2groupPageButton;
		protected ButtonNode _group1groupPageButton;
		protected ButtonNode _group0groupPageButton;
		protected ControlNode _group4completedIndicator;
		protected ControlNode _group3completedIndicator;
		protected ControlNode _group2completedIndicator;
		protected ControlNode _group1completedIndicator;
		protected ControlNode _group0completedIndicator;
		protected ControlNode _group4newCounterIndication;
		protected ControlNode _group3newCounterIndication;
		protected ControlNode _group2newCounterIndication;
		protected ControlNode _group1newCounterIndication;
		protected ControlNode _group0newCounterIndication;
		/// <summary>
		/// Text labels are found inside their group's button, and the counter labels inside their
		/// group's new counter indication, so those parents must be resolved first.
		/// </summary>
		protected MultilineBitmapTextNode _group4groupPageButtonGroupTxt;
		protected MultilineBitmapTextNode _group3groupPageButtonGroupTxt;
		protected MultilineBitmapTextNode _group2groupPageButtonGroupTxt;
		protected MultilineBitmapTextNode _group1groupPageButtonGroupTxt;
		protected MultilineBitmapTextNode _group0groupPageButtonGroupTxt;
		protected BitmapTextNode _group4newCounterIndicationNewCounterTxt;
		protected BitmapTextNode _group3newCounterIndicationNewCounterTxt;
		protected BitmapTextNode _group2newCounterIndicationNewCounterTxt;
		protected BitmapTextNode _group1newCounterIndicationNewCounterTxt;
		protected BitmapTextNode _group0newCounterIndicationNewCounterTxt;

		#endregion

		/// <summary>
		/// Event name strings passed to SendEvent and PostStateMachineEventAsync. Show, Hide and
		/// Hidden go to itemsAnim, Up goes to the group buttons, NotCompleted and Completed go to
		/// the completed indicators, and the three counter events go to the new counter
		/// indications.
		/// </summary>
		public static class States
		{
			public const string Show = "show";
			public const string Hide = "hide";
			public const string Hidden = "hidden";
			public const string Up = "up";
			public const string NotCompleted = "notCompleted";
			public const string Completed = "completed";
			public const string HideCounter = "hideCounter";
			public const string ShowCounter = "showCounter";
			public const string ShowCounterWithCompletion = "showCounterWithCompletion";
		}

		/// <summary>
		/// Passes the scene node straight to the base; all child lookup happens later in
		/// InitializeComponents.
		/// </summary>
		public CollectiblesThirdAlbumPage(AbstractNode node)
			: base(node)
		{}

		/// <summary>
		/// Fills the five base lists in group order 0 to 4, so the same index picks the same group
		/// in every list. For example, index 2 gives _group2groupPageButton in GroupButtons and
		/// _group2completedIndicator in CompleteGroupIndicatorList. The lists are only appended to
		/// here, never cleared, so a second call would add another five entries to each.
		/// </summary>
		protected override void OnInitialize()
		{
			GroupCollectedStateLabels.AddRange(
				new List<MultilineBitmapTextNode>
				{
					_group0groupPageButtonGroupTxt,
					_group1groupPageButtonGroupTxt,
					_group2groupPageButtonGroupTxt,
					_group3groupPageButtonGroupTxt,
					_group4groupPageButtonGroupTxt,
				});

			GroupButtons.AddRange(
				new List<ButtonNode>
				{
					_group0groupPageButton,
					_group1groupPageButton,
					_group2groupPageButton,
					_group3groupPageButton,
					_group4groupPageButton,
				});

			CompleteGroupIndicatorList.AddRange(
				new List<AbstractNode>
				{
					_group0completedIndicator,
					_group1completedIndicator,
					_group2completedIndicator,
					_group3completedIndicator,
					_group4completedIndicator,
				});

			GroupNewIndicatorList.AddRange(
				new List<AbstractNode>
				{
					_group0newCounterIndication,
					_group1newCounterIndication,
					_group2newCounterIndication,
					_group3newCounterIndication,
					_group4newCounterIndication,
				});
				
			GroupNewIndicatorLabelList.AddRange(
				new List<BitmapTextNode>
				{
					_group0newCounterIndicationNewCounterTxt,
					_group1newCounterIndicationNewCounterTxt,
					_group2newCounterIndicationNewCounterTxt,
					_group3newCounterIndicationNewCounterTxt,
					_group4newCounterIndicationNewCounterTxt,
				});
			

			// Called after the lists are filled, so any base initialization runs with all five
			// entries of each list present.
			base.OnInitialize();
		}

		#region Methods

		/// <summary>
		/// Sends Hidden synchronously before posting Show, so the Show event always follows a
		/// Hidden event on itemsAnim, whatever state it was in. The isEntrancePage flag has no
		/// effect in this override.
		/// </summary>
		public override Task ItemsShow(bool isEntrancePage = false)
		{
			ItemsAnim_Hidden();
			return _itemsAnim.PostStateMachineEventAsync(States.Show);
		}

		/// <summary>
		/// Posts Hide with no Hidden step first and returns the posting task, so callers can await
		/// it.
		/// </summary>
		public override Task ItemsHideAsync()
		{
			return _itemsAnim.PostStateMachineEventAsync(States.Hide);
		}

		/// <summary>
		/// Unlike ItemsShow and ItemsHideAsync, these wrappers call SendEvent directly and return
		/// nothing, so there is no task to await.
		/// </summary>
		public void ItemsAnim_Show()
		{
			_itemsAnim.StateMachine.SendEvent(States.Show);
		}

		public void ItemsAnim_Hide()
		{
			_itemsAnim.StateMachine.SendEvent(States.Hide);
		}

		public void ItemsAnim_Hidden()
		{
			_itemsAnim.StateMachine.SendEvent(States.Hidden);
		}

		/// <summary>
		/// Each per-group wrapper sends one fixed event to one node of group 4. The same set of six
		/// wrappers repeats below for groups 3, 2, 1 and 0.
		/// </summary>
		public void Group4groupPageButton_Up()
		{
			_group4groupPageButton.StateMachine.SendEvent(States.Up);
		}

		/// <summary>
		/// NotCompleted and Completed are the only two events this page sends to a completed
		/// indicator.
		/// </summary>
		public void Group4completedIndicator_NotCompleted()
		{
			_group4completedIndicator.StateMachine.SendEvent(States.NotCompleted);
		}

		public void Group4completedIndicator_Completed()
		{
			_group4completedIndicator.StateMachine.SendEvent(States.Completed);
		}

		/// <summary>
		/// The counter indication receives three events: HideCounter, ShowCounter and
		/// ShowCounterWithCompletion. None of these wrappers sets the NewCounterTxt label's text.
		/// </summary>
		public void Group4newCounterIndication_HideCounter()
		{
			_group4newCounterIndication.StateMachine.SendEvent(States.HideCounter);
		}

		public void Group4newCounterIndication_ShowCounter()
		{
			_group4newCounterIndication.StateMachine.SendEvent(States.ShowCounter);
		}

		public void Group4newCounterIndication_ShowCounterWithCompletion()
		{
			_group4newCounterIndication.StateMachine.SendEvent(States.ShowCounterWithCompletion);
		}

		public void Group3groupPageButton_Up()
		{
			_group3groupPageButton.StateMachine.SendEvent(States.Up);
		}

		public void Group3completedIndicator_NotCompleted()
		{
			_group3completedIndicator.StateMachine.SendEvent(States.NotCompleted);
		}

		public void Group3completedIndicator_Completed()
		{
			_group3completedIndicator.StateMachine.SendEvent(States.Completed);
		}

		public void Group3newCounterIndication_HideCounter()
		{
			_group3newCounterIndication.StateMachine.SendEvent(States.HideCounter);
		}

		public void Group3newCounterIndication_ShowCounter()
		{
			_group3newCounterIndication.StateMachine.SendEvent(States.ShowCounter);
		}

		public void Group3newCounterIndication_ShowCounterWithCompletion()
		{
			_group3newCounterIndication.StateMachine.SendEvent(States.ShowCounterWithCompletion);
		}

		public void Group2groupPageButton_Up()
		{
			_group2groupPageButton.StateMachine.SendEvent(States.Up);
		}

		public void Group2completedIndicator_NotCompleted()
		{
			_group2completedIndicator.StateMachine.SendEvent(States.NotCompleted);
		}

		public void Group2completedIndicator_Completed()
		{
			_group2completedIndicator.StateMachine.SendEvent(States.Completed);
		}

		public void Group2newCounterIndication_HideCounter()
		{
			_group2newCounterIndication.StateMachine.SendEvent(States.HideCounter);
		}

		public void Group2newCounterIndication_ShowCounter()
		{
			_group2newCounterIndication.StateMachine.SendEvent(States.ShowCounter);
		}

		public void Group2newCounterIndication_ShowCounterWithCompletion()
		{
			_group2newCounterIndication.StateMachine.SendEvent(States.ShowCounterWithCompletion);
		}

		public void Group1groupPageButton_Up()
		{
			_group1groupPageButton.StateMachine.SendEvent(States.Up);
		}

		public void Group1completedIndicator_NotCompleted()
		{
			_group1completedIndicator.StateMachine.SendEvent(States.NotCompleted);
		}

		public void Group1completedIndicator_Completed()
		{
			_group1completedIndicator.StateMachine.SendEvent(States.Completed);
		}

		public void Group1newCounterIndication_HideCounter()
		{
			_group1newCounterIndication.StateMachine.SendEvent(States.HideCounter);
		}

		public void Group1newCounterIndication_ShowCounter()
		{
			_group1newCounterIndication.StateMachine.SendEvent(States.ShowCounter);
		}

		public void Group1newCounterIndication_ShowCounterWithCompletion()
		{
			_group1newCounterIndication.StateMachine.SendEvent(States.ShowCounterWithCompletion);
		}

		/// <summary>
		/// Group 0 is index 0 in every base list, the first entry added in OnInitialize.
		/// </summary>
		public void Group0groupPageButton_Up()
		{
			_group0groupPageButton.StateMachine.SendEvent(States.Up);
		}

		public void Group0completedIndicator_NotCompleted()
		{
			_group0completedIndicator.StateMachine.SendEvent(States.NotCompleted);
		}

		public void Group0completedIndicator_Completed()
		{
			_group0completedIndicator.StateMachine.SendEvent(States.Completed);
		}

		public void Group0newCounterIndication_HideCounter()
		{
			_group0newCounterIndication.StateMachine.SendEvent(States.HideCounter);
		}

		public void Group0newCounterIndication_ShowCounter()
		{
			_group0newCounterIndication.StateMachine.SendEvent(States.ShowCounter);
		}

		public void Group0newCounterIndication_ShowCounterWithCompletion()
		{
			_group0newCounterIndication.StateMachine.SendEvent(States.ShowCounterWithCompletion);
		}

		/// <summary>
		/// Resolves nodes top down: itemsAnim from the scene object, the groups from itemsAnim,
		/// then buttons and indicators from their group, then labels from their button or
		/// indicator. Each lookup uses a field set on an earlier line, so reordering these
		/// statements would search from a field that is still null.
		/// </summary>
		protected override void InitializeComponents()
		{
			_itemsAnim = _sceneObject.FindById<ControlNode>("itemsAnim");
			_group4  = _itemsAnim.FindById<ContainerNode>("group4");
			_group3  = _itemsAnim.FindById<ContainerNode>("group3");
			_group2  = _itemsAnim.FindById<ContainerNode>("group2");
			_group1  = _itemsAnim.FindById<ContainerNode>("group1");
			_group0  = _itemsAnim.FindById<ContainerNode>("group0");
			// The same id appears in every group, so each search is scoped to its own group
			// container to get that group's node.
			_group4groupPageButton  = _group4.FindById<ButtonNode>("groupPageButton");
			_group3groupPageButton  = _group3.FindById<ButtonNode>("groupPageButton");
			_group2groupPageButton  = _group2.FindById<ButtonNode>("groupPageButton");
			_group1groupPageButton  = _group1.FindById<ButtonNode>("groupPageButton");
			_group0groupPageButton  = _group0.FindById<ButtonNode>("groupPageButton");
			_group4completedIndicator  = _group4.FindById<ControlNode>("completedIndicator");
			_group3completedIndicator  = _group3.FindById<ControlNode>("completedIndicator");
			_group2completedIndicator  = _group2.FindById<ControlNode>("completedIndicator");
			_group1completedIndicator  = _group1.FindById<ControlNode>("completedIndicator");
			_group0completedIndicator  = _group0.FindById<ControlNode>("completedIndicator");
			_group4newCounterIndication  = _group4.FindById<ControlNode>("newCounterIndication");
			_group3newCounterIndication  = _group3.FindById<ControlNode>("newCounterIndication");
			_group2newCounterIndication  = _group2.FindById<ControlNode>("newCounterIndication");
			_group1newCounterIndication  = _group1.FindById<ControlNode>("newCounterIndication");
			_group0newCounterIndication  = _group0.FindById<ControlNode>("newCounterIndication");
			_group4groupPageButtonGroupTxt  = _group4groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group3groupPageButtonGroupTxt  = _group3groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group2groupPageButtonGroupTxt  = _group2groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group1groupPageButtonGroupTxt  = _group1groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group0groupPageButtonGroupTxt  = _group0groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group4newCounterIndicationNewCounterTxt  = _group4newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			_group3newCounterIndicationNewCounterTxt  = _group3newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			_group2newCounterIndicationNewCounterTxt  = _group2newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			_group1newCounterIndicationNewCounterTxt  = _group1newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			_group0newCounterIndicationNewCounterTxt  = _group0newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			// Base setup runs only after every field here has been assigned.
			base.InitializeComponents();
		}


		#endregion
	}
}
