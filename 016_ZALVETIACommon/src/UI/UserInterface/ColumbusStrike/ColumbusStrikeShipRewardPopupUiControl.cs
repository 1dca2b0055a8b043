/*
 * Fills and drives the ship reward popup. The constructor receives a factory that creates reward
 * icon and separator nodes. InitializeComponents finds the popup, its layout holder, the close
 * button and the text in the scene. InitializeAsync then appends one icon per reward into the
 * holder, with plus separators between the icons. The remaining methods send event names from
 * States to the popup and close button state machines, and they rely on the fields already being
 * set.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.Model.Reward;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;
using Evtero.Fsm;
using System.Collections.Generic;

namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike
{
    [SceneResource("ColumbusStrike/RewardPopup/scene.object")]
    public class ColumbusStrikeShipRewardPopupUiControl : PopupV3Layout<Unit>
    {
        private readonly IBenefitRewardItemsUiControlFactory _benefitRewardItemsUiControlFactory;
        protected ControlNode _popup;
        protected LinearLayoutGroupNode _rewardsHolder;
        protected ButtonNode _closeBtn;
        protected BitmapTextNode _marksTheSpotText;
        
        #region Constructors

        /// <summary>
        /// Constructor needed for autofac resolving
        /// </summary>
        /// <param name="node">Root scene node</param>
        public ColumbusStrikeShipRewardPopupUiControl(ContainerNode node, 
            IBenefitRewardItemsUiControlFactory benefitRewardItemsUiControlFactory) : base(node)
        {
            _benefitRewardItemsUiControlFactory = benefitRewardItemsUiControlFactory;
        }

        #endregion
        
        #region Public methods

        /// <summary>
        /// Fills the rewards holder with reward icons separated by plus signs
        /// </summary>
        public async Task InitializeAsync(IEnumerable<RewardInfo> rewardInfos)
        {
            // Rewards are awaited one at a time, so children appear in the same order as the
            // sequence; three rewards yield icon, plus, icon, plus, icon, five children in all.
            foreach (var rewardInfo in rewardInfos)
            {
                // The separator test looks at the holder's current children rather than the loop
                // position. On a holder that already has children, a plus sign is therefore placed
                // before the first new icon as well.
                if (_rewardsHolder.Children.Count > 0)
                {
                    var separator = await _benefitRewardItemsUiControlFactory.GetPlusRewardSeparator();
                    _rewardsHolder.AddLayoutElementAsChild(separator);
                }
                
                // The second argument tells the factory whether this is the only reward: for a
                // one-item sequence it is true, and for two or more it is false for every icon.
                var rewardIconNode = await _benefitRewardItemsUiControlFactory.GetBenefitIconUiControl(rewardInfo, rewardInfos.Count() == 1);
                _rewardsHolder.AddLayoutElementAsChild(rewardIconNode);
            }
        }
        
        public void Popup_Show()
        {    
            _popup.StateMachine.SendEvent(States.Show);
        }
        
        public void Popup_Hide()
        {    
            _popup.StateMachine.SendEvent(States.Hide);
        }
        
        public void CloseBtn_Up()
        {    
            _closeBtn.StateMachine.SendEvent(States.Up);
        }
        
        public void CloseBtn_UpCollect()
        {    
            _closeBtn.StateMachine.SendEvent(States.UpCollect);
        }
        
        #endregion

        #region AbstractUiControl implementation

        /// <summary>
        /// Initializes scene components
        /// </summary>
        protected override void InitializeComponents()
        {
        	_popup = _sceneObject.FindById<ControlNode>("Popup");
        	// The holder, the button and the text are searched under the popup node, so the popup
        	// lookup must come first.
        	_rewardsHolder = _popup.FindById<LinearLayoutGroupNode>("rewardsHolder");
        	_closeBtn = _popup.FindById<ButtonNode>("CloseBtn");
        	_marksTheSpotText = _popup.FindById<BitmapTextNode>("marksTheSpotText");
         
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
            public const string UpCollect = "up_collect";
        }
    }
}
