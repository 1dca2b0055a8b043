/*
 * Wraps the scene object from the chest holder resource and drives two state machines inside it:
 * one that switches the content between pocket and overlapped layouts, and one that shows a star
 * rarity. InitializeComponents resolves the three child nodes by id, and every public method
 * relies on that having run. SetIcon places a layout element in the icon group, SetRarity turns a
 * number into a rarity event, and SetPocketState and SetRegularState turn the IIconPocketStates
 * calls into content events.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.RewardsCommon;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using LayoutElementUiControlBase = Slots.Common.Screen.LayoutElementUiControl;

namespace ZALVETIA.Common.UI.UserInterface.BenefitIcons.PymentPages
{
    [DynamicSceneResource("UnifiedBenefitIcons/PaymentPageHolders/chestRewardHolder.object")]
    [NotUniquePerMoment(4)]
    public class ChestPaymentPageIconHolderUiControl : LayoutElementUiControl,
        IIconPocketStates
    {
        #region Fields & properties

        /// <summary>
        /// Root of the content state machine; the icon group and the rarity node are both looked up
        /// beneath it, so they are only found if this node exists.
        /// </summary>
        protected ControlNode _contentStates;
        protected LinearLayoutGroupNode _iconHolder;
        protected ControlNode _rarity;

        public void SetIcon(LayoutElementUiControlBase icon)
        {
            // The icon becomes a child of the linear layout group found by id "iconHolder", and
            // that group handles its placement.
            _iconHolder.AddLayoutElementAsChild(icon);
        }

        public void SetRarity(int rarity)
        {
            // Only 1 to 5 send an event: SetRarity(3) sends "3_stars", while 0, negative values or
            // 6 match no case and leave the rarity state as it was.
            switch (rarity)
            {
                case 1:
                    Rarity_1Stars();
                    break;
                case 2:
                    Rarity_2Stars();
                    break;
                case 3:
                    Rarity_3Stars();
                    break;
                case 4:
                    Rarity_4Stars();
                    break;
                case 5:
                    Rarity_5Stars();
                    break;
            }
        }

        public void SetPocketState()
        {
            // The pocket layout maps directly to the "pocket" event.
            ContentStates_Pocket();
        }

        public void SetRegularState()
        {
            // The regular state maps to the "overlapped" event, not to an event named "regular".
            ContentStates_Overlapped();
        }


        #endregion

        #region States

        /// <summary>
        /// These constants repeat the literals the methods below send; the methods use the
        /// literals, not the constants, so renaming a state in the scene means changing both
        /// places.
        /// </summary>
        public static class States
        {
            public const string Overlapped = "overlapped";
            public const string Pocket = "pocket";
            public const string N1Stars = "1_stars";
            public const string N2Stars = "2_stars";
            public const string N3Stars = "3_stars";
            public const string N4Stars = "4_stars";
            public const string N5Stars = "5_stars";
        }

        public void ContentStates_Overlapped()
        {
            _contentStates.StateMachine.SendEvent("overlapped");
        }

        public void ContentStates_Pocket()
        {
            _contentStates.StateMachine.SendEvent("pocket");
        }

        public void Rarity_1Stars()
        {
            _rarity.StateMachine.SendEvent("1_stars");
        }

        public void Rarity_2Stars()
        {
            _rarity.StateMachine.SendEvent("2_stars");
        }

        public void Rarity_3Stars()
        {
            _rarity.StateMachine.SendEvent("3_stars");
        }

        public void Rarity_4Stars()
        {
            _rarity.StateMachine.SendEvent("4_stars");
        }

        public void Rarity_5Stars()
        {
            _rarity.StateMachine.SendEvent("5_stars");
        }

        #endregion

        protected override void InitializeComponents()
        {
            // Content states is found first because the icon group and the rarity node are
            // searched inside it rather than from the scene root.
            _contentStates = _sceneObject.FindById<ControlNode>("contentStates");
            _iconHolder = _contentStates.FindById<LinearLayoutGroupNode>("iconHolder");
            _rarity = _contentStates.FindById<ControlNode>("rarity");
            // Base initialization runs only after all three fields are assigned.
            base.InitializeComponents();
        }

        public ChestPaymentPageIconHolderUiControl(BoundsLayoutElementNode rootNode) : base(rootNode)
        {
        }
    }
}
