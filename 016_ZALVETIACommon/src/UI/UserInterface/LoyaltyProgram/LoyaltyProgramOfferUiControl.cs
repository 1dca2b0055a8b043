/*
 * Drives one store offer card. It writes the token price and the crossed-out price as
 * comma-separated text. It toggles three state machines for the cut price, the gradient fill and
 * the call-to-action button. It exposes holder nodes where callers place rewards, tooltips and
 * overlay labels. RedeemOfferClicked hands subscribers straight to the button's Clicked event.
 * Draw culls the card: it computes the card's world bounding rectangle and skips rendering
 * whenever that rectangle misses the screen rectangle supplied by the screen manager.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using Evtero.Fsm;
using Evtero.Utils;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    [NotUniquePerMoment(100)]
    [SceneResource("LoyaltyProgram/Store/offer.object", AsyncStates.Preload)]
    public class LoyaltyProgramOfferUiControl : LayoutElementUiControl
    {
        public static class States
        {
            public const string Hide = "hide";
            public const string Show = "show";
            public const string Empty = "empty";
            public const string Intro = "intro";
            public const string Static = "static";
            public const string Outro = "outro";
            public const string Up = "up";
            public const string Disabled = "disabled";
            public const string Unavailable = "unavailable";
        }

        /// <summary>
        /// Used only by Draw, to obtain the screen rectangle for culling.
        /// </summary>
        private readonly IScreenManager _screenManager;

        protected LinearLayoutGroupNode _rewardHolder;
        protected ControlNode _cutPriceStates;
        protected ControlNode _offerGradientFillStates;
        protected ButtonNode _buttonCTA;
        protected ContainerNode _labelObjectHolder;
        protected ContainerNode _offerTooltipHolder;
        protected BitmapTextNode _cutPriceValue;
        protected BitmapTextNode _togaPrice;

        public LinearLayoutGroupNode RewardHolder => _rewardHolder;
        public ContainerNode TooltipHolder => _offerTooltipHolder;
        public ContainerNode OverlaysHolder => _labelObjectHolder;

        /// <summary>
        /// No handler list is kept here; add and remove go straight to the button, so a handler is
        /// removed only when the same delegate instance is passed.
        /// </summary>
        public event Action RedeemOfferClicked
        {
            add => _buttonCTA.Clicked += value;
            remove => _buttonCTA.Clicked -= value;
        }

        public LoyaltyProgramOfferUiControl(BoundsLayoutElementNode rootNode, IScreenManager screenManager) : base(rootNode)
        {
            _screenManager = screenManager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            CalculateBounds(BoundsCalculateOption.WorldScale);
        }

        /// <summary>
        /// Takes a long, while SetCutPrice takes an int; both use the same formatting extension.
        /// </summary>
        public void SetTogaTokensCost(long togaTokensCost)
        {
            _togaPrice.TextRenderer.Text = togaTokensCost.ToCommaSeparatedString();
        }
        public void DisableBuyButton()
        {
            ButtonCTA_Disabled();
        }
        /// <summary>
        /// Sends intro only from outro or empty. A call while the node is already in intro or
        /// static sends nothing, so repeated calls don't resend the event.
        /// </summary>
        public void DimIntro()
        {
            if (_offerGradientFillStates.IsInState(States.Outro) || _offerGradientFillStates.IsInState(States.Empty))
            {
                OfferGradientFillStates_Intro();
            }
        }
        /// <summary>
        /// The counterpart of DimIntro: it sends outro only from intro or static and does nothing
        /// from outro or empty, so the two methods alternate the fill.
        /// </summary>
        public void DimOutro()
        {
            if (_offerGradientFillStates.IsInState(States.Intro) || _offerGradientFillStates.IsInState(States.Static))
            {
                OfferGradientFillStates_Outro();
            }
        }
        /// <summary>
        /// The text is set before the show event, so the label already holds the new value when it
        /// appears.
        /// </summary>
        public void SetCutPrice(int oldPrice)
        {
            _cutPriceValue.TextRenderer.Text = oldPrice.ToCommaSeparatedString();
            CutPriceStates_Show();
        }
        /// <summary>
        /// Hides the cut price and puts the button into its unavailable state; the token price text
        /// is left as it was.
        /// </summary>
        public void SetUnavailableStatus()
        {
            CutPriceStates_Hide();
            ButtonCTA_Unavailable();
        }

        /// <summary>
        /// The integer screen rectangle is converted to floats and compared with a box built from
        /// the world position, origin, local bounding rect and transform. For example, with a
        /// screen of 0,0 to 1280,720 and a card whose bounds start at x 1400, the rectangles don't
        /// intersect and base.Draw is skipped entirely.
        /// </summary>
        public override void Draw(RenderContext renderContext)
        {
            // currentRect starts at default because it is passed by ref and filled by
            // ToRectangleF.
            RectangleF currentRect = default, bounds;
            Rectangle coordinateSystem = _screenManager.CoordinateSystem;
            Rectangle.ToRectangleF(ref coordinateSystem, ref currentRect);
            RectangleF.BoundingRectangle(_sceneObject.TransformModel.WorldTransform.Position, _sceneObject.TransformModel.WorldTransform.Origin,
                _sceneObject.BoundingRect, _sceneObject.TransformModel.WorldTransform.Transform, out bounds);
            if (RectangleF.Intersects(ref currentRect, ref bounds))
            {
                base.Draw(renderContext);
            }
        }

        public void CutPriceStates_Hide()
        {
            _cutPriceStates.StateMachine.SendEvent(States.Hide);
        }
        public void CutPriceStates_Show()
        {
            _cutPriceStates.StateMachine.SendEvent(States.Show);
        }
        public void OfferGradientFillStates_Empty()
        {
            _offerGradientFillStates.StateMachine.SendEvent(States.Empty);
        }
        public void OfferGradientFillStates_Intro()
        {
            _offerGradientFillStates.StateMachine.SendEvent(States.Intro);
        }
        public void OfferGradientFillStates_Static()
        {
            _offerGradientFillStates.StateMachine.SendEvent(States.Static);
        }
        public void OfferGradientFillStates_Outro()
        {
            _offerGradientFillStates.StateMachine.SendEvent(States.Outro);
        }
        public void ButtonCTA_Up()
        {
            _buttonCTA.StateMachine.SendEvent(States.Up);
        }
        public void ButtonCTA_Disabled()
        {
            _buttonCTA.StateMachine.SendEvent(States.Disabled);
        }
        public void ButtonCTA_Unavailable()
        {
            _buttonCTA.StateMachine.SendEvent(States.Unavailable);
        }
        /// <summary>
        /// The price texts are found inside cutPriceStates and inside the button, so those parent
        /// nodes are resolved first.
        /// </summary>
        protected override void InitializeComponents()
        {
            _rewardHolder = _sceneObject.FindById<LinearLayoutGroupNode>("rewardHolder");
            _cutPriceStates = _sceneObject.FindById<ControlNode>("cutPriceStates");
            _offerGradientFillStates = _sceneObject.FindById<ControlNode>("offerGradientFillStates");
            _buttonCTA = _sceneObject.FindById<ButtonNode>("buttonCTA");
            _labelObjectHolder = _sceneObject.FindById<ContainerNode>("labelObjectHolder");
            _offerTooltipHolder = _sceneObject.FindById<ContainerNode>("offerTooltipHolder");
            _cutPriceValue = _cutPriceStates.FindById<BitmapTextNode>("cutPriceValue");
            _togaPrice = _buttonCTA.FindById<BitmapTextNode>("togaPrice");
            base.InitializeComponents();
        }
    }
}
