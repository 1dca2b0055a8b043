/*
 * Fills the body of a benefit-icon tooltip by acting as a visitor over benefit icon states. Of the
 * shown overloads, only the collectibles one changes the view, and the other twelve are empty.
 * InitializeComponents looks up the text and star nodes under tooltipContentStates and saves the
 * text each count node was authored with. Each collectibles Visit then sends one chest event to
 * the content state machine and at most one star event to the stars state machine. It also
 * rewrites the count, total and name texts, using the saved templates for the two counts. Visit
 * reads the nodes and templates that InitializeComponents stores, so that method must have run
 * first.
 */
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.ExtraReward
{
    [SceneResource("LantavexShow/TopPanel/tooltipsContent.object")]
    public class ExtraRewardIconTooltipContentUiControl : UiControl, IBenefitIconsStateVisitor
    {
        /// <summary>
        /// Event names passed as plain strings to SendEvent, so a value changed here without the
        /// matching state in the scene object sends an event that nothing handles by that name.
        /// </summary>
        public static class States
        {
            public const System.String Chest3 = @"chest3";
            public const System.String Chest4 = @"chest4";
            public const System.String Chest5 = @"chest5";
            public const System.String Chest7 = @"chest7";
            public const System.String Chest8 = @"chest8";
            public const System.String Chest21 = @"chest21";
            public const System.String Chest22 = @"chest22";
            public const System.String Chest23 = @"chest23";
            public const System.String Chest24 = @"chest24";
            /// <summary>
            /// Sent only by TooltipContentStates_DoubleGift, which the collectibles Visit never
            /// calls, so it is shown only when a caller invokes that method directly.
            /// </summary>
            public const System.String DoubleGift = @"doubleGift";
            /// <summary>
            /// The values begin with a digit, and a C# identifier cannot, which is why these
            /// constant names carry a leading N.
            /// </summary>
            public const System.String N1Stars = @"1_stars";
            public const System.String N2Stars = @"2_stars";
            public const System.String N3Stars = @"3_stars";
            public const System.String N4Stars = @"4_stars";
            public const System.String N5Stars = @"5_stars";
        }

        // Nodes.

        protected ControlNode _tooltipContentStates;
        /// <summary>
        /// This node and the other text and star nodes are found under tooltipContentStates, not at
        /// the scene root, so they must be its descendants in the scene object.
        /// </summary>
        protected BitmapTextNode _count;
        protected BitmapTextNode _totalCount;
        protected BitmapTextNode _chestName;
        protected ControlNode _stars;

        /// <summary>
        /// Kept apart from the node because Visit overwrites the node text; reading the template
        /// back after the first Visit would give the last formatted number instead of the {0}
        /// placeholder.
        /// </summary>
        private string _countTemplate;
        private string _totalCountTemplate;

        public ExtraRewardIconTooltipContentUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        // Inputs.

        public void Visit(CollectiblesBenefitIconState state)
        {
            // Chest type ids 3, 4, 5, 7, 8 and 21 to 24 each select their own content state; any
            // other id, for example 6 or 0, falls back to the chest3 content.
            switch (state.ChestInfo.ChestTypeId)
            {
                case 3:
                    TooltipContentStates_Chest3();
                    break;

                case 4:
                    TooltipContentStates_Chest4();
                    break;

                case 5:
                    TooltipContentStates_Chest5();
                    break;

                case 7:
                    TooltipContentStates_Chest7();
                    break;

                case 8:
                    TooltipContentStates_Chest8();
                    break;

                case 21:
                    TooltipContentStates_Chest21();
                    break;

                case 22:
                    TooltipContentStates_Chest22();
                    break;

                case 23:
                    TooltipContentStates_Chest23();
                    break;

                case 24:
                    TooltipContentStates_Chest24();
                    break;

                default:
                    TooltipContentStates_Chest3();
                    break;
            }

            // Rareness 1 to 5 selects that many stars; any other value, such as 0 or 6, sends no
            // event, so the stars keep the state left by the previous Visit or by the scene.
            switch (state.ChestInfo.Rareness)
            {
                case 1:
                    Stars_1Stars();
                    break;

                case 2:
                    Stars_2Stars();
                    break;

                case 3:
                    Stars_3Stars();
                    break;

                case 4:
                    Stars_4Stars();
                    break;

                case 5:
                    Stars_5Stars();
                    break;
            }

            // The text captured at initialization is used as the format template, with the count
            // replacing {0}, so every Visit on the same instance shows the new numbers.
            _count.TextRenderer.Text = string.Format(_countTemplate, state.ChestInfo.Count);
            // With a template of "{0}" and a TotalCount of 12 the node shows "12"; a template that
            // has no {0} would be shown unchanged whatever the number.
            _totalCount.TextRenderer.Text = string.Format(_totalCountTemplate, state.ChestInfo.TotalCount);
            // ToUpper uses the current culture, so the displayed name can differ between locales
            // for some letters.
            _chestName.TextRenderer.Text = state.ChestInfo.ChestName.ToUpper();
        }
        /// <summary>
        /// Each remaining overload is empty, so visiting any other benefit type leaves the tooltip
        /// showing whatever the last collectibles Visit set.
        /// </summary>
        public void Visit(CraftingBenefitIconState state)
        {
        }
        public void Visit(HpBenefitIconState state)
        {
        }
        public void Visit(MgapBenefitIconState state)
        {
        }
        public void Visit(DralevoBenefitIconState state)
        {
        }
        public void Visit(TicketBenefitIconState state)
        {
        }
        public void Visit(BoostBenefitIconState state)
        {
        }
        public void Visit(BoostDurationBenefitIconState state)
        {
        }
        public void Visit(ExtraPicksBenefitIconState state)
        {
        }
        public void Visit(SkipMIssionCardBenefitIconState state)
        {
        }
        public void Visit(StampCardBenefitIconState state)
        {
        }
        public void Visit(BarBenefitIconState state)
        {
        }
        public void Visit(ExtraWheelsBenefitIconState state)
        {
        }

        // States.

        public void TooltipContentStates_Chest3()
        {
            // Each chest method sends a single event to the content state machine; the methods do
            // not track the current state, so calling one repeatedly just resends the same event.
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest3);
        }

        public void TooltipContentStates_Chest4()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest4);
        }

        public void TooltipContentStates_Chest5()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest5);
        }

        public void TooltipContentStates_Chest7()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest7);
        }

        public void TooltipContentStates_Chest8()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest8);
        }

        public void TooltipContentStates_Chest21()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest21);
        }

        public void TooltipContentStates_Chest22()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest22);
        }

        public void TooltipContentStates_Chest23()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest23);
        }

        public void TooltipContentStates_Chest24()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.Chest24);
        }

        public void TooltipContentStates_DoubleGift()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_tooltipContentStates.StateMachine, States.DoubleGift);
        }

        public void Stars_1Stars()
        {
            // The star methods target the _stars state machine instead of the content one, so a
            // star change never alters which chest content is shown.
            Evtero.Fsm.BaseStateExtension.SendEvent(_stars.StateMachine, States.N1Stars);
        }

        public void Stars_2Stars()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_stars.StateMachine, States.N2Stars);
        }

        public void Stars_3Stars()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_stars.StateMachine, States.N3Stars);
        }

        public void Stars_4Stars()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_stars.StateMachine, States.N4Stars);
        }

        public void Stars_5Stars()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_stars.StateMachine, States.N5Stars);
        }

        protected override void InitializeComponents()
        {
            // This is the only lookup made from the scene root; the four lookups after it search
            // within this node.
            _tooltipContentStates = _sceneObject.FindById<ControlNode>("tooltipContentStates");
            _count = _tooltipContentStates.FindById<BitmapTextNode>("count");
            _totalCount = _tooltipContentStates.FindById<BitmapTextNode>("totalCount");
            _chestName = _tooltipContentStates.FindById<BitmapTextNode>("chestName");
            _stars = _tooltipContentStates.FindById<ControlNode>("stars");
            // The templates are read here because no Visit can have written to the texts yet.
            _countTemplate = _count.TextRenderer.Text;
            _totalCountTemplate = _totalCount.TextRenderer.Text;
            base.InitializeComponents();
        }
    }
}
