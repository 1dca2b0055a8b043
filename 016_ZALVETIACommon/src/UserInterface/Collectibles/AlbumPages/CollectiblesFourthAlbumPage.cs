/*
 * Binds five item groups (indexed 0 to 4) from a scene object to fields, hands their widgets to
 * the base album page as parallel per-group lists, and drives the page's animations by sending
 * string events to node state machines. InitializeComponents resolves every node by id, walking
 * down from the scene object to itemsAnim, then to each group, then to each group's children.
 * OnInitialize reads those fields, so the lookups must already have run when it is called.
 * ItemsShow and ItemsHideAsync post events to itemsAnim and return a task, while the public
 * Widget_Event methods send one event to one widget without returning anything.
 */
namespace ZALVETIA.Common.UserInterface.Collectibles.AlbumPages
{
    using Evtero.Ext;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Widgets;
    using Slots.Common.Scene.Resources;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// The attribute ties the class to this scene resource; every id looked up in
    /// InitializeComponents has to exist in that object's node tree under the parent it is looked
    /// up from.
    /// </summary>
    [SceneResource("Collectibles/Album/albumPage3.object")]
    public class CollectiblesFourthAlbumPage : CollectiblesAlbumPageBase
    {
        /// <summary>
        /// Root container for the items; all five groups are looked up beneath it, and its state
        /// machine receives the page-level show and hide events.
        /// </summary>
        protected ControlNode _itemsAnim;
        /// <summary>
        /// Group containers, declared in 4, 2, 3, 0, 1 order. Only the order used in OnInitialize
        /// decides each group's index in the base lists.
        /// </summary>
        protected RenderStatesNode _group4;
        protected RenderStatesNode _group2;
        protected RenderStatesNode _group3;
        protected RenderStatesNode _group0;
        protected RenderStatesNode _group1;
        /// <summary>
        /// One button per group. Each is registered in GroupButtons, and each is the parent under
        /// which that group's itemValue label is found.
        /// </summary>
        protected ButtonNode _group4groupPageButton;
        protected ButtonNode _group2groupPageButton;
        protected ButtonNode _group3groupPageButton;
        protected ButtonNode _group0groupPageButton;
        protected ButtonNode _group1groupPageButton;
        /// <summary>
        /// Per-group completion indicators, switched with the Completed and NotCompleted events.
        /// </summary>
        protected ControlNode _group4completedIndicator;
        protected ControlNode _group2completedIndicator;
        protected ControlNode _group3completedIndicator;
        protected ControlNode _group0completedIndicator;
        protected ControlNode _group1completedIndicator;
        /// <summary>
        /// Per-group "new" counter indicators. Each is the parent of that group's NewCounterTxt
        /// label and accepts three events: hide, show, and show with completion.
        /// </summary>
        protected ControlNode _group4newCounterIndication;
        protected ControlNode _group2newCounterIndication;
        protected ControlNode _group3newCounterIndication;
        protected ControlNode _group0newCounterIndication;
        protected ControlNode _group1newCounterIndication;
        /// <summary>
        /// Multiline labels inside each group button, registered as GroupCollectedStateLabels.
        /// </summary>
        protected MultilineBitmapTextNode _group4groupPageButtonitemValue;
        protected MultilineBitmapTextNode _group2groupPageButtonitemValue;
        protected MultilineBitmapTextNode _group3groupPageButtonitemValue;
        protected MultilineBitmapTextNode _group0groupPageButtonitemValue;
        protected MultilineBitmapTextNode _group1groupPageButtonitemValue;
        /// <summary>
        /// Counter text nodes inside each newCounterIndication, registered as
        /// GroupNewIndicatorLabelList.
        /// </summary>
        protected BitmapTextNode _group4newCounterIndicationNewCounterTxt;
        protected BitmapTextNode _group2newCounterIndicationNewCounterTxt;
        protected BitmapTextNode _group3newCounterIndicationNewCounterTxt;
        protected BitmapTextNode _group0newCounterIndicationNewCounterTxt;
        protected BitmapTextNode _group1newCounterIndicationNewCounterTxt;

        /// <summary>
        /// Only forwards the node to the base; all widget fields stay null until
        /// InitializeComponents assigns them.
        /// </summary>
        public CollectiblesFourthAlbumPage(AbstractNode node) : base(node)
        {
        }

        protected override void OnInitialize()
        {
            // Each of the five lists is filled in group order 0, 1, 2, 3, 4, so index i points to
            // the same group in every list. For example, index 2 is _group2's button, label,
            // completion indicator, counter and counter text. AddRange appends, so the lists would
            // hold duplicates if this method ran a second time.
            GroupButtons.AddRange(new List<ButtonNode>{_group0groupPageButton,_group1groupPageButton,_group2groupPageButton,_group3groupPageButton,_group4groupPageButton});
            GroupCollectedStateLabels.AddRange(new List<MultilineBitmapTextNode>{_group0groupPageButtonitemValue,_group1groupPageButtonitemValue,_group2groupPageButtonitemValue,_group3groupPageButtonitemValue,_group4groupPageButtonitemValue});
            CompleteGroupIndicatorList.AddRange(new List<AbstractNode>{_group0completedIndicator,_group1completedIndicator,_group2completedIndicator,_group3completedIndicator,_group4completedIndicator});
            GroupNewIndicatorList.AddRange(new List<AbstractNode>{_group0newCounterIndication,_group1newCounterIndication,_group2newCounterIndication,_group3newCounterIndication,_group4newCounterIndication});
            GroupNewIndicatorLabelList.AddRange(new List<BitmapTextNode>{_group0newCounterIndicationNewCounterTxt,_group1newCounterIndicationNewCounterTxt,_group2newCounterIndicationNewCounterTxt,_group3newCounterIndicationNewCounterTxt,_group4newCounterIndicationNewCounterTxt});
            // Runs last, after all five lists are filled, so whatever the base does during
            // initialization sees every group.
            base.OnInitialize();
        }

        /// <summary>
        /// This page always reports itself as an extension page to the base class.
        /// </summary>
        protected override bool IsExtensionPage => true;

        #region Overrides of CollectiblesAlbumPageBase

        /// <summary>
        /// Chooses the itemsAnim event from the flag. With the default false it posts
        /// ShowNavigation, and with true it posts ShowEntrance. The returned task is whatever
        /// PostStateMachineEventAsync returns; it is passed through without being awaited here.
        /// </summary>
        public override Task ItemsShow(bool isEntrancePage = false)
        {
            if (!isEntrancePage)
                return _itemsAnim.PostStateMachineEventAsync(States.ShowNavigation);
            return _itemsAnim.PostStateMachineEventAsync(States.ShowEntrance);
        }

        /// <summary>
        /// Always posts HideNavigation, whichever show event was used before. There is no
        /// entrance-specific hide.
        /// </summary>
        public override Task ItemsHideAsync()
        {
            return _itemsAnim.PostStateMachineEventAsync(States.HideNavigation);
        }

        #endregion

        /// <summary>
        /// Synchronous counterparts to the async methods above. They push the event straight into
        /// itemsAnim's state machine and give the caller nothing to await.
        /// </summary>
        public void ItemsAnim_ShowNavigation()
        {
            _itemsAnim.StateMachine.SendEvent(States.ShowNavigation);
        }

        public void ItemsAnim_HideNavigation()
        {
            _itemsAnim.StateMachine.SendEvent(States.HideNavigation);
        }

        public void ItemsAnim_ShowEntrance()
        {
            _itemsAnim.StateMachine.SendEvent(States.ShowEntrance);
        }

        /// <summary>
        /// ShownEntrance can be sent only through this method; neither ItemsShow nor ItemsHideAsync
        /// ever posts it.
        /// </summary>
        public void ItemsAnim_ShownEntrance()
        {
            _itemsAnim.StateMachine.SendEvent(States.ShownEntrance);
        }

        /// <summary>
        /// Group 4's widget events. The same six-method pattern (button Up, two completion events,
        /// three counter events) repeats below for groups 2, 3, 0 and 1, each method targeting only
        /// that group's own node.
        /// </summary>
        public void Group4groupPageButton_Up()
        {
            _group4groupPageButton.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// NotCompleted and Completed form the pair for group 4's completion indicator.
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
        /// HideCounter, ShowCounter and ShowCounterWithCompletion all go to group 4's counter
        /// indicator node and not to its text child.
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

        /// <summary>
        /// Group 2's events, targeting group 2's nodes only.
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
        /// Group 3's events, targeting group 3's nodes only.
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
        /// Group 0's events; group 0 is index 0 in every base list.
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
        /// Group 1's events, which end the per-group event methods.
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
        /// Each lookup is made from a parent assigned by an earlier line, so the order of these
        /// steps matters. itemsAnim must be found before the groups, the groups before their
        /// buttons and indicators, and those before their text nodes. Moving a line above the line
        /// that sets its parent would call FindById on a null field.
        /// </summary>
        protected override void InitializeComponents()
        {
            _itemsAnim = _sceneObject.FindById<ControlNode>("itemsAnim");
            // The group ids are distinct, so the groups can be looked up from the same parent.
            _group4 = _itemsAnim.FindById<RenderStatesNode>("group4");
            _group2 = _itemsAnim.FindById<RenderStatesNode>("group2");
            _group3 = _itemsAnim.FindById<RenderStatesNode>("group3");
            _group0 = _itemsAnim.FindById<RenderStatesNode>("group0");
            _group1 = _itemsAnim.FindById<RenderStatesNode>("group1");
            // Every group names its button "groupPageButton". Searching from each group's own
            // node, not from itemsAnim, is what tells the five buttons apart.
            _group4groupPageButton = _group4.FindById<ButtonNode>("groupPageButton");
            _group2groupPageButton = _group2.FindById<ButtonNode>("groupPageButton");
            _group3groupPageButton = _group3.FindById<ButtonNode>("groupPageButton");
            _group0groupPageButton = _group0.FindById<ButtonNode>("groupPageButton");
            _group1groupPageButton = _group1.FindById<ButtonNode>("groupPageButton");
            _group4completedIndicator = _group4.FindById<ControlNode>("completedIndicator");
            _group2completedIndicator = _group2.FindById<ControlNode>("completedIndicator");
            _group3completedIndicator = _group3.FindById<ControlNode>("completedIndicator");
            _group0completedIndicator = _group0.FindById<ControlNode>("completedIndicator");
            _group1completedIndicator = _group1.FindById<ControlNode>("completedIndicator");
            _group4newCounterIndication = _group4.FindById<ControlNode>("newCounterIndication");
            _group2newCounterIndication = _group2.FindById<ControlNode>("newCounterIndication");
            _group3newCounterIndication = _group3.FindById<ControlNode>("newCounterIndication");
            _group0newCounterIndication = _group0.FindById<ControlNode>("newCounterIndication");
            _group1newCounterIndication = _group1.FindById<ControlNode>("newCounterIndication");
            // The label is searched inside the button rather than the group, matching where it
            // sits in the scene tree.
            _group4groupPageButtonitemValue = _group4groupPageButton.FindById<MultilineBitmapTextNode>("itemValue");
            _group2groupPageButtonitemValue = _group2groupPageButton.FindById<MultilineBitmapTextNode>("itemValue");
            _group3groupPageButtonitemValue = _group3groupPageButton.FindById<MultilineBitmapTextNode>("itemValue");
            _group0groupPageButtonitemValue = _group0groupPageButton.FindById<MultilineBitmapTextNode>("itemValue");
            _group1groupPageButtonitemValue = _group1groupPageButton.FindById<MultilineBitmapTextNode>("itemValue");
            // The id is "NewCounterTxt" with capitals, unlike the other child ids, and it is
            // searched under each counter indicator.
            _group4newCounterIndicationNewCounterTxt = _group4newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            _group2newCounterIndicationNewCounterTxt = _group2newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            _group3newCounterIndicationNewCounterTxt = _group3newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            _group0newCounterIndicationNewCounterTxt = _group0newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            _group1newCounterIndicationNewCounterTxt = _group1newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            // The base runs after all thirty fields are assigned.
            base.InitializeComponents();
        }

        /// <summary>
        /// Event names shared by the async and sync methods. They are compared as strings, so each
        /// value has to match the scene's state machine events exactly. The navigation and entrance
        /// names use underscores, while the widget events use camel case.
        /// </summary>
        public static class States
        {
            public const string ShowNavigation = "show_navigation";
            public const string HideNavigation = "hide_navigation";
            public const string ShowEntrance = "show_entrance";
            public const string ShownEntrance = "shown_entrance";
            public const string Up = "up";
            public const string NotCompleted = "notCompleted";
            public const string Completed = "completed";
            public const string HideCounter = "hideCounter";
            public const string ShowCounter = "showCounter";
            public const string ShowCounterWithCompletion = "showCounterWithCompletion";
        }
    }
}
