/*
 * Shows a scene-based popup that reports a count taken from a reward. InitializeComponents looks
 * up the popup node, its close button and its text node in the loaded scene. Initialize then
 * writes the reward's AditionalValues count into that text. The other methods drive the popup and
 * the button by sending the event names held in States to their state machines. All of them read
 * the looked-up fields, so InitializeComponents must have run first.
 */
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.Model.Reward;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;


namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike
{
    [DynamicSceneResource("ColumbusStrike/BombStrikePopup/scene.object")]
    public class ColumbusStrikeBombStrikeRewardPopupUiControl : PopupV3Layout<Unit>
    {
        
      protected ControlNode _popUp;
      protected ButtonNode _closeBtn;
      protected BitmapTextNode _eliminateTxt;
      
        
        #region Constructors

        /// <summary>
        /// Constructor needed for autofac resolving
        /// </summary>
        /// <param name="node">Root scene node</param>
        public ColumbusStrikeBombStrikeRewardPopupUiControl(ContainerNode node) : base(node)
        {
        }

        #endregion
        
        #region Public methods

        /// <summary>
        /// Sets the eliminated items count text
        /// </summary>
        public void Initialize(RewardInfo rewardInfo)
        {
            // The text shows only how many entries AditionalValues holds, not their contents; for
            // example, three entries display as "3".
            _eliminateTxt.TextRenderer.Text = rewardInfo.AditionalValues.Count.ToString();
        }
        
        public void PopUp_Show()
        {    
            _popUp.StateMachine.SendEvent(States.Show);
        }
        
        public void PopUp_Hide()
        {    
            _popUp.StateMachine.SendEvent(States.Hide);
        }
        
        public void CloseBtn_Up()
        {    
            _closeBtn.StateMachine.SendEvent(States.Up);
        }
        
        #endregion

        #region AbstractUiControl implementation

        /// <summary>
        /// Initializes scene components
        /// </summary>
        protected override void InitializeComponents()
        {
        	// The close button and the text are searched under the popup node rather than the
        	// whole scene, so this lookup has to come first.
        	_popUp = _sceneObject.FindById<ControlNode>("popUp");
        	_closeBtn = _popUp.FindById<ButtonNode>("CloseBtn");
        	_eliminateTxt = _popUp.FindById<BitmapTextNode>("eliminateTxt");
         
            // Initialize one level lower children
            base.InitializeComponents();
        }
        #endregion

        /// <summary>
        /// Class holding constants for all defined states for this ui control.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Up = "up";
        }
    }
}
