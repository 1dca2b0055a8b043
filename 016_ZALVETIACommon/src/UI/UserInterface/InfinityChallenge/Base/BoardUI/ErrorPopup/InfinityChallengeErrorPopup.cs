/*
 * Shows a landscape error popup for an Infinity Challenge. InitializeComponents finds the
 * background holder, two text lines and a close button under the popup root.
 * InitializeDynamicAssets fills the background, and InitializeInfo writes the challenge name in
 * upper case on the first line. The remaining methods send "default", "hide" or "up" events to the
 * popup root and the close button.
 */
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.ErrorPopup
{
    [DynamicSceneResourceAttribute("{InfinityCommon}/ErrorPopup/sceneErrorPopup.object")]
    public class InfinityChallengeErrorPopup : ZALVETIA.Common.UI.UserInterface.Popups.PopupV3Layout<Evtero.Unit>, IInfinityChallengeErrorPopup
    {
        protected ControlNode _sceneErrorPopup;
        protected ContainerNode _bgHolder;
        protected BitmapTextNode _line1Txt;
        protected BitmapTextNode _line0Txt;
        protected ButtonNode _closeBtn;
        
        public override OrientationInPortrait OrientationInPortrait
        {
            get { return OrientationInPortrait.Landscape; }
        }
        public InfinityChallengeErrorPopup(ContainerNode node) : base(node)
        {
        }
        
        
         public void InitializeDynamicAssets(InfinityCommonDynamicAssetsBase assets)
         {
            // Skips quietly when there is no asset set or the scene has no bgHolder, rather than
            // passing a null holder on.
            if(assets == null || _bgHolder == null)
                return;
            
            assets.SetSingleChild(assets.PopupBackground, _bgHolder);
         }
         
         public void InitializeInfo(string challengeName)
         {      
             // The null check only covers the text node. A null challengeName still throws at
             // ToUpper.
             if (_line0Txt != null)
             {
                 _line0Txt.TextRenderer.Text = challengeName.ToUpper();
             }
         }
      
        
        
        public void SceneErrorPopup_Default()
        {
        	_sceneErrorPopup.StateMachine.SendEvent(InfinityChallengeErrorPopup.States.Default);
        }
        public void SceneErrorPopup_Hide()
        {
            _sceneErrorPopup.StateMachine.SendEvent(InfinityChallengeErrorPopup.States.Hide);
        }
        public void CloseBtn_Up()
        {
        	_closeBtn.StateMachine.SendEvent(InfinityChallengeErrorPopup.States.Up);
        }
        
        /// <summary>
        /// Event names sent to the popup and button state machines.
        /// </summary>
        public static class States
        {
        	public const string Default = "default";
        	public const string Hide = "hide";
        	public const string Up = "up";
        }
        /// <summary>
        /// The background, text lines and button are all searched under sceneErrorPopup, so that
        /// node must be found first.
        /// </summary>
        protected override void InitializeComponents()
        {
        	_sceneErrorPopup = _sceneObject.FindById<ControlNode>("sceneErrorPopup");
        	_bgHolder = _sceneErrorPopup.FindById<ContainerNode>("bgHolder");
        	_line1Txt = _sceneErrorPopup.FindById<BitmapTextNode>("line1Txt");
        	_line0Txt = _sceneErrorPopup.FindById<BitmapTextNode>("line0Txt");
        	_closeBtn = _sceneErrorPopup.FindById<ButtonNode>("CloseBtn");
        
        	base.InitializeComponents();
        }
    }
}
