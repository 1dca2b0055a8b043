/*
 * Connects a five-group album page scene to the shared album-page lists and gives callers named
 * triggers for its state machines. InitializeComponents looks up nodes by id from the top down:
 * itemsAnim, then the group0 to group4 containers under it, then each group's button and
 * indicators, then the text nodes inside those. OnInitialize then adds these nodes to the base
 * lists in group 0 to 4 order, so index i in every list is group i. ItemsShow resets the items
 * animation to hidden before it posts the show event. Every other method sends one fixed event to
 * one node's state machine.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Collectibles.AlbumPages
{
	/// <summary>
	/// The resource path names the scene object whose node ids InitializeComponents searches for.
	/// </summary>
	[SceneResource("Collectibles/Album/albumPage0.object", SceneAspect.LegacyV3)]
	public class CollectiblesFirstAlbumPage : CollectiblesAlbumPageBase
	{
		/// <summary>
		/// Parent of all five group containers, and the node whose state machine runs the show and
		/// hide animation of the page's items.
		/// </summary>
		protected ControlNode _itemsAnim;
		/// <summary>
		/// Each child lookup is scoped to one of these containers, so the same child ids resolve to
		/// a different node for each group.
		/// </summary>
		protected ContainerNode _group4;
		protected ContainerNode _group3;
		protected ContainerNode _group2;
		protected ContainerNode _group1;
		protected ContainerNode _group0;
		/// <summary>
		/// Buttons found inside each group container under the shared id groupPageButton.
		/// </summary>
		protected ButtonNode _group4groupPageButton;
		protected ButtonNode _group3groupPageButton;
		protected ButtonNode _group2groupPageButton;
		protected ButtonNode _group1groupPageButton;
		protected ButtonNode _group0groupPageButton;
		/// <summary>
		/// Indicators driven by the completed and notCompleted events.
		/// </summary>
		protected ControlNode _group4completedIndicator;
		protected ControlNode _group3completedIndicator;
		protected ControlNode _group2completedIndicator;
		protected ControlNode _group1completedIndicator;
		protected ControlNode _group0completedIndicator;
		/// <summary>
		/// Indicators driven by the three counter events, and parents of the counter text nodes.
		/// </summary>
		protected ControlNode _group4newCounterIndication;
		protected ControlNode _group3newCounterIndication;
		protected ControlNode _group2newCounterIndication;
		protected ControlNode _group1newCounterIndication;
		protected ControlNode _group0newCounterIndication;
		/// <summary>
		/// Text nodes found inside each group's page button.
		/// </summary>
		protected MultilineBitmapTextNode _group4groupPageButtonGroupTxt;
		protected MultilineBitmapTextNode _group3groupPageButtonGroupTxt;
		protected MultilineBitmapTextNode _group2groupPageButtonGroupTxt;
		protected MultilineBitmapTextNode _group1groupPageButtonGroupTxt;
		protected MultilineBitmapTextNode _group0groupPageButtonGroupTxt;
		/// <summary>
		/// Text nodes found inside each group's new-counter indicator.
		/// </summary>
		protected BitmapTextNode _group4newCounterIndicationNewCounterTxt;
		protected BitmapTextNode _group3newCounterIndicationNewCounterTxt;
		protected BitmapTextNode _group2newCounterIndicationNewCounterTxt;
		protected BitmapTextNode _group1newCounterIndicationNewCounterTxt;
		protected BitmapTextNode _group0newCounterIndicationNewCounterTxt;

		/// <summary>
		/// Event names posted or sent to the node state machines, so each string has to match an
		/// event defined on the target node in the scene.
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
		/// Passes the scene node on to the base page.
		/// </summary>
		public CollectiblesFirstAlbumPage(AbstractNode node) : base(node)
		{
		}

		protected override void OnInitialize()
		{
			// The fields are declared from group 4 down to 0 but added from 0 up to 4. This keeps
			// index i the same group in all five lists. The lists get whatever the fields hold at
			// this point, so InitializeComponents must already have filled them.
			GroupCollectedStateLabels.AddRange(new List<MultilineBitmapTextNode>()
			{
				_group0groupPageButtonGroupTxt,
				_group1groupPageButtonGroupTxt,
				_group2groupPageButtonGroupTxt,
				_group3groupPageButtonGroupTxt,
				_group4groupPageButtonGroupTxt
			});
			GroupButtons.AddRange(new List<ButtonNode>()
			{
				_group0groupPageButton,
				_group1groupPageButton,
				_group2groupPageButton,
				_group3groupPageButton,
				_group4groupPageButton,
			});

			// Same group 0 to 4 order as the labels and buttons.
			CompleteGroupIndicatorList.AddRange(new List<AbstractNode>()
			{
				_group0completedIndicator,
				_group1completedIndicator,
				_group2completedIndicator,
				_group3completedIndicator,
				_group4completedIndicator
			});

			// Same group 0 to 4 order, matched by index with the counter labels below.
			GroupNewIndicatorList.AddRange(new List<AbstractNode>()
			{
				_group0newCounterIndication,
				_group1newCounterIndication,
				_group2newCounterIndication,
				_group3newCounterIndication,
				_group4newCounterIndication
			});

			// Matched by index with GroupNewIndicatorList, so label i sits inside indicator i.
			GroupNewIndicatorLabelList.AddRange(new List<BitmapTextNode>()
			{
				_group0newCounterIndicationNewCounterTxt,
				_group1newCounterIndicationNewCounterTxt,
				_group2newCounterIndicationNewCounterTxt,
				_group3newCounterIndicationNewCounterTxt,
				_group4newCounterIndicationNewCounterTxt
			});

			// Runs after all five lists are filled, so the base setup sees every group's nodes.
			base.OnInitialize();
		}

		/// <summary>
		/// This override ignores isEntrancePage. The hidden event is sent first and without
		/// waiting, so the show animation always starts from the hidden state, even if the page was
		/// left partly shown. The returned task comes from posting the show event.
		/// </summary>
		public override Task ItemsShow(bool isEntrancePage = false)
		{
			ItemsAnim_Hidden();
			return _itemsAnim.PostStateMachineEventAsync(States.Show);
		}

		/// <summary>
		/// Unlike ItemsShow, there is no reset step, so the hide animation starts from whatever
		/// state the items are in.
		/// </summary>
		public override Task ItemsHideAsync()
		{
			return _itemsAnim.PostStateMachineEventAsync(States.Hide);
		}

		/// <summary>
		/// Sends the event right away and returns nothing, unlike ItemsShow and ItemsHideAsync,
		/// which give back a task from posting the event.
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
		/// Group 4 gets six triggers: button up, two completion events and three counter events.
		/// Groups 3, 2, 1 and 0 repeat the same six against their own nodes.
		/// </summary>
		public void Group4groupPageButton_Up()
		{
			_group4groupPageButton.StateMachine.SendEvent(States.Up);
		}
		
		public void Group4completedIndicator_NotCompleted()
		{
			_group4completedIndicator.StateMachine.SendEvent(States.NotCompleted);
		}

		public void Group4completedIndicator_Completed()
		{
			_group4completedIndicator.StateMachine.SendEvent(States.Completed);
		}

		/// <summary>
		/// Three counter events share one indicator node; which of them applies is left to the
		/// caller.
		/// </summary>
		public void Group4newCounterIndication_HideCounter()
		{
			_group4newCounterIndication.StateMachine.SendEvent(States.HideCounter);
		}

		public void Group4newCounterIndication_ShowCounter()
		{
			_group4newCounterIndication.StateMachine.SendEvent(States.ShowCounter);
		}

		/// <summary>
		/// Sends the counter event that carries completion, rather than the plain show-counter one.
		/// </summary>
		public void Group4newCounterIndication_ShowCounterWithCompletion()
		{
			_group4newCounterIndication.StateMachine.SendEvent(States.ShowCounterWithCompletion);
		}
		
		/// <summary>
		/// Group 3 triggers, the same set as group 4.
		/// </summary>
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
		
		/// <summary>
		/// Group 2 triggers, the same set as group 4.
		/// </summary>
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
		
		/// <summary>
		/// Group 1 triggers, the same set as group 4.
		/// </summary>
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
		/// Group 0 triggers, the same set as group 4.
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
		/// Each lookup searches a node found on an earlier line, so the order must hold: itemsAnim,
		/// then the group containers, then the buttons and indicators, then their text nodes.
		/// Moving a line above the lookup of its parent would search from an unset field.
		/// </summary>
		protected override void InitializeComponents()
		{
			_itemsAnim = _sceneObject.FindById<ControlNode>("itemsAnim");
			_group4 = _itemsAnim.FindById<ContainerNode>("group4");
			_group3 = _itemsAnim.FindById<ContainerNode>("group3");
			_group2 = _itemsAnim.FindById<ContainerNode>("group2");
			_group1 = _itemsAnim.FindById<ContainerNode>("group1");
			_group0 = _itemsAnim.FindById<ContainerNode>("group0");
			// All five groups use the id groupPageButton, and the lookup from the group's own
			// container tells them apart.
			_group4groupPageButton = _group4.FindById<ButtonNode>("groupPageButton");
			_group3groupPageButton = _group3.FindById<ButtonNode>("groupPageButton");
			_group2groupPageButton = _group2.FindById<ButtonNode>("groupPageButton");
			_group1groupPageButton = _group1.FindById<ButtonNode>("groupPageButton");
			_group0groupPageButton = _group0.FindById<ButtonNode>("groupPageButton");
			_group4completedIndicator = _group4.FindById<ControlNode>("completedIndicator");
			_group3completedIndicator = _group3.FindById<ControlNode>("completedIndicator");
			_group2completedIndicator = _group2.FindById<ControlNode>("completedIndicator");
			_group1completedIndicator = _group1.FindById<ControlNode>("completedIndicator");
			_group0completedIndicator = _group0.FindById<ControlNode>("completedIndicator");
			_group4newCounterIndication = _group4.FindById<ControlNode>("newCounterIndication");
			_group3newCounterIndication = _group3.FindById<ControlNode>("newCounterIndication");
			_group2newCounterIndication = _group2.FindById<ControlNode>("newCounterIndication");
			_group1newCounterIndication = _group1.FindById<ControlNode>("newCounterIndication");
			_group0newCounterIndication = _group0.FindById<ControlNode>("newCounterIndication");
			// Searched inside the page button, not the group container.
			_group4groupPageButtonGroupTxt = _group4groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group3groupPageButtonGroupTxt = _group3groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group2groupPageButtonGroupTxt = _group2groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group1groupPageButtonGroupTxt = _group1groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			_group0groupPageButtonGroupTxt = _group0groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
			// Searched inside the new-counter indicator, which was found two steps earlier.
			_group4newCounterIndicationNewCounterTxt = _group4newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			_group3newCounterIndicationNewCounterTxt = _group3newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			_group2newCounterIndicationNewCounterTxt = _group2newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			_group1newCounterIndicationNewCounterTxt = _group1newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
			_group0newCounterIndicationNewCounterTxt = _group0newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");

			// Called after every field is set, so base code running here can already use this
			// page's nodes.
			base.InitializeComponents();
		}
	}
}
