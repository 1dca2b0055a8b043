/*
 * Binds one album page scene to typed node fields and gives it five identical groups, numbered 0
 * to 4, each made of a page button with a text label, a completed indicator and a new-item counter
 * with its own text. InitializeComponents resolves every node by id, walking down from itemsAnim
 * to each group container and then to that group's children. OnInitialize then hands those nodes
 * to the base class as five lists, each in group order 0 to 4, before the base initialization
 * runs. All other methods only forward a fixed event name from States to one node's state machine,
 * either synchronously through SendEvent or as an awaitable post.
 */
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Fsm;
using System.Collections.Generic;

namespace ZALVETIA.Common.UserInterface.Collectibles.AlbumPages
{
    /// <summary>
    /// Associates this page class with the scene object file it binds to; the ids looked up in
    /// InitializeComponents are resolved inside that loaded scene.
    /// </summary>
    [SceneResource("Collectibles/Album/albumPage1.object")]
    public class CollectiblesSecondAlbumPage : CollectiblesAlbumPageBase 
    {
        /// <summary>
        /// Root of the page's item content: every group container is looked up beneath it, and it
        /// alone receives the Show, Hide and Hidden events.
        /// </summary>
        protected ControlNode _itemsAnim;
        /// <summary>
        /// Group containers; each holds children with the same ids as the others, so the children
        /// are only told apart by which container they are looked up in.
        /// </summary>
        protected ContainerNode _group4;
        protected ContainerNode _group3;
        protected ContainerNode _group2;
        protected ContainerNode _group1;
        protected ContainerNode _group0;
        /// <summary>
        /// Page buttons, one per group; they receive only the Up event here.
        /// </summary>
        protected ButtonNode _group4groupPageButton;
        protected ButtonNode _group3groupPageButton;
        protected ButtonNode _group2groupPageButton;
        protected ButtonNode _group1groupPageButton;
        protected ButtonNode _group0groupPageButton;
        /// <summary>
        /// Completed indicators, switched between the NotCompleted and Completed events.
        /// </summary>
        protected ControlNode _group4completedIndicator;
        protected ControlNode _group3completedIndicator;
        protected ControlNode _group2completedIndicator;
        protected ControlNode _group1completedIndicator;
        protected ControlNode _group0completedIndicator;
        /// <summary>
        /// New-item counters, driven by the HideCounter, ShowCounter and ShowCounterWithCompletion
        /// events; each contains one of the counter text nodes below.
        /// </summary>
        protected ControlNode _group4newCounterIndication;
        protected ControlNode _group3newCounterIndication;
        protected ControlNode _group2newCounterIndication;
        protected ControlNode _group1newCounterIndication;
        protected ControlNode _group0newCounterIndication;
        /// <summary>
        /// Multiline text nodes found inside each group's page button rather than directly inside
        /// the group container.
        /// </summary>
        protected MultilineBitmapTextNode _group4groupPageButtonGroupTxt;
        protected MultilineBitmapTextNode _group3groupPageButtonGroupTxt;
        protected MultilineBitmapTextNode _group2groupPageButtonGroupTxt;
        protected MultilineBitmapTextNode _group1groupPageButtonGroupTxt;
        protected MultilineBitmapTextNode _group0groupPageButtonGroupTxt;
        /// <summary>
        /// Counter text nodes found inside each group's new-item counter node.
        /// </summary>
        protected BitmapTextNode _group4newCounterIndicationNewCounterTxt;
        protected BitmapTextNode _group3newCounterIndicationNewCounterTxt;
        protected BitmapTextNode _group2newCounterIndicationNewCounterTxt;
        protected BitmapTextNode _group1newCounterIndicationNewCounterTxt;
        protected BitmapTextNode _group0newCounterIndicationNewCounterTxt;

        /// <summary>
        /// Event names passed as strings to node state machines; changing a value changes the event
        /// every matching helper method sends.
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
        /// Only forwards the node to the base; no lookups happen here, so every field stays null
        /// until InitializeComponents runs.
        /// </summary>
        public CollectiblesSecondAlbumPage(AbstractNode node)
            : base(node)
        {

        }
        
        /// <summary>
        /// Appends the group nodes to base-class lists in the same order in every list, so index i
        /// in each list refers to group i, for example index 2 is the button, completed indicator,
        /// counter and labels of group2. If this ran before InitializeComponents, null entries
        /// would be appended instead, and because AddRange appends, running it twice would store
        /// each group twice.
        /// </summary>
        protected override void OnInitialize()
        {
            // The page button text nodes go into GroupCollectedStateLabels, one per group.
            GroupCollectedStateLabels.AddRange(new List<MultilineBitmapTextNode>
            {
                _group0groupPageButtonGroupTxt,
                _group1groupPageButtonGroupTxt,
                _group2groupPageButtonGroupTxt,
                _group3groupPageButtonGroupTxt,
                _group4groupPageButtonGroupTxt,
            });

            GroupButtons.AddRange(new List<ButtonNode>
            {
                _group0groupPageButton,
                _group1groupPageButton,
                _group2groupPageButton,
                _group3groupPageButton,
                _group4groupPageButton,
            });

            // The completed indicators are stored as AbstractNode, so code reading this list gets
            // the base node type, not ControlNode.
            CompleteGroupIndicatorList.AddRange(new List<AbstractNode>
            {
                _group0completedIndicator,
                _group1completedIndicator,
                _group2completedIndicator,
                _group3completedIndicator,
                _group4completedIndicator,
            });

            GroupNewIndicatorList.AddRange(new List<AbstractNode>
            {
                _group0newCounterIndication,
                _group1newCounterIndication,
                _group2newCounterIndication,
                _group3newCounterIndication,
                _group4newCounterIndication,
            });

            GroupNewIndicatorLabelList.AddRange(new List<BitmapTextNode>
            {
                _group0newCounterIndicationNewCounterTxt,
                _group1newCounterIndicationNewCounterTxt,
                _group2newCounterIndicationNewCounterTxt,
                _group3newCounterIndicationNewCounterTxt,
                _group4newCounterIndicationNewCounterTxt,
            });

            // The base initialization runs last, when all five lists already hold their five
            // entries.
            base.OnInitialize();
        }

        /// <summary>
        /// The isEntrancePage argument is not read, so every call takes the same path: the Hidden
        /// event is sent synchronously first, then Show is posted, and the returned task is the one
        /// from that post. The Hidden event is thus already sent before the Show request is made.
        /// </summary>
        public override Task ItemsShow(bool isEntrancePage = false)
        {
            ItemsAnim_Hidden();
			return _itemsAnim.PostStateMachineEventAsync(States.Show);
        }

        /// <summary>
        /// Posts Hide and returns its task without first sending any reset event, unlike ItemsShow.
        /// </summary>
        public override Task ItemsHideAsync()
        {
			return _itemsAnim.PostStateMachineEventAsync(States.Hide);
        }

        /// <summary>
        /// Synchronous counterparts of the show and hide calls: they send the event at once and
        /// return nothing, so a caller cannot await the result.
        /// </summary>
        public void ItemsAnim_Show()
        {  
            _itemsAnim.StateMachine.SendEvent(States.Show);
            
        }

        public void ItemsAnim_Hide()
        {  
            _itemsAnim.StateMachine.SendEvent(States.Hide);
            
        }

        /// <summary>
        /// Also used by ItemsShow to send the Hidden event before Show is posted.
        /// </summary>
        public void ItemsAnim_Hidden()
        {  
            _itemsAnim.StateMachine.SendEvent(States.Hidden);
            
        }

        /// <summary>
        /// Per-group helpers follow one pattern: each sends exactly one States constant to one node
        /// of one group, and the set below for group 4 is repeated for groups 3, 2, 1 and 0.
        /// </summary>
        public void Group4groupPageButton_Up()
        {  
            _group4groupPageButton.StateMachine.SendEvent(States.Up);
            
        }

        /// <summary>
        /// The two completed indicator events give each group a choice of two indicator states.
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
        /// The three counter events give each group's counter a hidden state, a shown state and a
        /// shown state with completion.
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
        /// Same helpers as group 4, aimed at the nodes found under group3.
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
        /// Same helpers as group 4, aimed at the nodes found under group2.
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
        /// Same helpers as group 4, aimed at the nodes found under group1.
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
        /// Same helpers as group 4, aimed at the nodes found under group0.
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
        /// Lookups go from parent to child, so each line depends on a field set earlier in this
        /// method: itemsAnim first, then the group containers, then their buttons and indicators,
        /// then the text nodes inside those. Reordering them would make a lookup run on a null
        /// parent.
        /// </summary>
        protected override void InitializeComponents()
        {
            // itemsAnim is the only node looked up on the scene object held by the base class; all
            // other lookups are scoped below it.
            _itemsAnim = base._sceneObject.FindById<ControlNode>("itemsAnim");
            _group4 = _itemsAnim.FindById<ContainerNode>("group4");
            _group3 = _itemsAnim.FindById<ContainerNode>("group3");
            _group2 = _itemsAnim.FindById<ContainerNode>("group2");
            _group1 = _itemsAnim.FindById<ContainerNode>("group1");
            _group0 = _itemsAnim.FindById<ContainerNode>("group0");
            // Every group uses the id groupPageButton, so the search must start from that group's
            // container to get its own button.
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
            // The group text is searched for inside the button, so it depends on the button fields
            // assigned above.
            _group4groupPageButtonGroupTxt = _group4groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
            _group3groupPageButtonGroupTxt = _group3groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
            _group2groupPageButtonGroupTxt = _group2groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
            _group1groupPageButtonGroupTxt = _group1groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
            _group0groupPageButtonGroupTxt = _group0groupPageButton.FindById<MultilineBitmapTextNode>("GroupTxt");
            // The counter text is searched for inside the counter node, so it depends on the
            // counter fields assigned above.
            _group4newCounterIndicationNewCounterTxt = _group4newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            _group3newCounterIndicationNewCounterTxt = _group3newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            _group2newCounterIndicationNewCounterTxt = _group2newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            _group1newCounterIndicationNewCounterTxt = _group1newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            _group0newCounterIndicationNewCounterTxt = _group0newCounterIndication.FindById<BitmapTextNode>("NewCounterTxt");
            // The base component initialization runs only after all thirty fields have been
            // assigned.
            base.InitializeComponents();
        }
    }
}
