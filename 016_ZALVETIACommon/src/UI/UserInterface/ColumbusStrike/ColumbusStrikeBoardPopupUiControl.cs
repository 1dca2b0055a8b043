/*
 * Shows a popup that lists rewards: coin amounts go into a bitmap text node and chest rewards are
 * added as extra-large chest icons under a holder node. InitializeComponents finds the scene nodes
 * by id, from the scale container down through the popup. PostInitialize then fills those nodes
 * from a reward list, so it relies on that lookup having run first. The Show, Hide and Up methods
 * forward fixed event names to the state machines of the popup and the close button.
 */
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common;
using Slots.Common.Screen;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Evtero.Ext;
using ZALVETIA.Common.UI.Model.Reward;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike
{
    [DynamicSceneResource("ColumbusStrike/{WelcomePopup}/scene.object")]
    public class ColumbusStrikeBoardPopupUiControl : PopupV3Layout<Unit>
    {
        /// <summary>
        /// These values equal the event strings the methods below send as literals, so a change to
        /// one must be made to the other as well.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Up = "up";
        }

        private readonly IBenefitIconsUiControlFactory _benefitIconsUiControlFactory;

        protected BoundsLayoutElementNode _scaleContainer;
        protected ControlNode _popup;
        protected BitmapTextNode _rewardTxt;
        protected ContainerNode _benefitHolder;
        protected ButtonNode _closeBtn;

        public ColumbusStrikeBoardPopupUiControl(ContainerNode node, IBenefitIconsUiControlFactory benefitIconsUiControlFactory)
            : base(node)
        {
            _benefitIconsUiControlFactory = benefitIconsUiControlFactory;
        }

        public Task PostInitialize(IEnumerable<RewardInfo> rewardInfos)
        {
            return InitializeReward(rewardInfos, _benefitHolder, _rewardTxt);
        }

        /// <summary>
        /// Rewards are handled in list order and each icon is awaited before the next, so icons are
        /// added in that order. A second coins reward overwrites the text of the first, and any
        /// reward type other than coins or collectibles is skipped.
        /// </summary>
        private async Task InitializeReward(IEnumerable<RewardInfo> rewardInfos, ContainerNode containerNode,
            BitmapTextNode textNode)
        {
            foreach (var rewardInfo in rewardInfos)
            {
                switch (rewardInfo.RewardType)
                {
                    case RewardType.Coins:
                        textNode.TextRenderer.Text = TypeExtensions.ToCommaSeparatedString(rewardInfo.Value);
                        break;

                    case RewardType.Collectibles:
                        try
                        {
                            if (rewardInfo != null &&
                                rewardInfo.RewardType == RewardType.Collectibles)
                            {
                                // The chest's TypeId is used when ChestInfo provides one;
                                // otherwise the reward value is cast to int, so a value of 3 gives
                                // chest id 3.
                                int chestId = rewardInfo.ChestInfo?.TypeId ?? (int)rewardInfo.Value;

                                UiControl uiControl = await _benefitIconsUiControlFactory
                                    .GetBenefitIconUiControl(BenefitIconType.Chest, chestId,
                                        BenefitIconUiControlSize.XLarge);

                                containerNode.AddChild(uiControl);
                            }
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                        break;
                }
            }
        }

        public void Popup_Show()
        {
            _popup.StateMachine.SendEvent("show");
        }

        public void Popup_Hide()
        {
            _popup.StateMachine.SendEvent("hide");
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// The lookups nest: "popup" is searched only inside "scaleContainer", and the text, holder
        /// and close button only inside "popup". base.InitializeComponents runs after every field
        /// is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _scaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainer");
            _popup = _scaleContainer.FindById<ControlNode>("popup");
            _rewardTxt = _popup.FindById<BitmapTextNode>("rewardTxt");
            _benefitHolder = _popup.FindById<ContainerNode>("benefitHolder");
            _closeBtn = _popup.FindById<ButtonNode>("CloseBtn");

            base.InitializeComponents();
        }
    }
}
