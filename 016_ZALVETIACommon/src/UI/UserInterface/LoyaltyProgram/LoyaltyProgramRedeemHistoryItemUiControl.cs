/*
 * Represents one row of the redemption history. It shows a date as text and exposes a holder node
 * where the caller places the reward image.
 */
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    [NotUniquePerMoment(500)]
    [SceneResource("LoyaltyProgram/Popups/historyItem.object", AsyncStates.Preload)]
    public class LoyaltyProgramRedeemHistoryItemUiControl : LayoutElementUiControl
    {
        protected BitmapTextNode _date;
        protected ControlNode _rewardHistoryObjectHolder;

        public ControlNode ImageHolder => _rewardHistoryObjectHolder;

        public LoyaltyProgramRedeemHistoryItemUiControl(BoundsLayoutElementNode rootNode) : base(rootNode) { }

        /// <summary>
        /// ToShortDateString follows the current thread culture, so the same date can read
        /// differently on devices with different culture settings.
        /// </summary>
        public void SetRewardDate(DateTime dateTime)
        {
            _date.TextRenderer.Text = dateTime.ToShortDateString();
        }

        protected override void InitializeComponents()
        {
            _date = _sceneObject.FindById<BitmapTextNode>("date");
            _rewardHistoryObjectHolder = _sceneObject.FindById<ControlNode>("rewardHistoryObjectHolder");
            // Both nodes are direct children of the scene object, so their lookup order doesn't
            // matter; the base call comes last.
            base.InitializeComponents();
        }
    }
}
