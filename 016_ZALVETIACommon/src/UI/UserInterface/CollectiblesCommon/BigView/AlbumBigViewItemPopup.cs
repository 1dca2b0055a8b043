/*
 * Shows one collectible card in a landscape big-view popup. Initialize takes a card model and
 * first sets the collected or not-collected states on the item and text nodes. It then fills in
 * the name, the description and the star rating. For a collected card, the found-date text is
 * shown only when a date is set. ImageHolder exposes a node nested inside the icon, for callers to
 * place the card image. All node fields are assigned in InitializeComponents, which must run
 * before Initialize.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.BigView
{
    using JetBrains.Annotations;
    using Evtero;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Widgets;
    using Slots.Common.Scene.Resources;
    using Slots.Common.Utils;
    using System;
    using ZALVETIA.Common.Model.Collectibles.Models;
    using ZALVETIA.Common.UI.UserInterface.Popups;

    /// <summary>
    /// The scene object named here must contain the ids looked up in InitializeComponents,
    /// including the nested ones.
    /// </summary>
    [DynamicSceneResource("{LantavexShow}/BigView/bigViewItem.object")]
    public class AlbumBigViewItemPopup : PopupV3Layout<Unit>
    {
        [NotNull] protected ControlNode _ratingBgStates;
        [NotNull] protected ControlNode _itemStates;
        [NotNull] protected ControlNode _textContainer;
        [NotNull] protected ControlNode _ratingStates;
        [NotNull] protected ButtonNode _closeBtn;
        [NotNull] protected RenderStatesNode _bigViewIcon;
        [NotNull] protected MultilineBitmapTextNode _description;
        [NotNull] protected BitmapTextNode _name;
        [NotNull] protected MultilineBitmapTextNode _dateFound;
        [NotNull] protected ContainerNode _bigViewHolder;

        public AlbumBigViewItemPopup([NotNull] ContainerNode node) : base(node) { }
        
        /// <summary>
        /// This is bigViewHolder, found inside bigViewIcon, which itself sits inside ItemStates.
        /// </summary>
        [NotNull] public ContainerNode ImageHolder => _bigViewHolder;

        public override ZALVETIA.Common.UserInterface.Popups.OrientationInPortrait OrientationInPortrait =>
            ZALVETIA.Common.UserInterface.Popups.OrientationInPortrait.Landscape;

        /// <summary>
        /// States are set before the texts and rating are written, and both steps read the same
        /// card. A GroupCardModel is passed where ShowCardInfo expects a CollectedCardInfo.
        /// </summary>
        public void Initialize([NotNull] GroupCardModel card)
        {
            SetCardState(card);
            ShowCardInfo(card);
        }

        /// <summary>
        /// A collected card puts both the item and the text container into "collected" and then
        /// handles the date. Otherwise both go to "not_collected", and the date node's Hidden flag
        /// is left as it was.
        /// </summary>
        private void SetCardState([NotNull] GroupCardModel card)
        {
            if (card.IsCollected)
            {
                ItemStates_Collected();
                SetTextContainerCollectedState(card);
            }
            else
            {
                ItemStates_NotCollected();
                TextContainer_NotCollected();
            }
        }

        /// <summary>
        /// Rareness 1 to 3 share the 3-star background with 1, 2 or 3 stars, while 4 and 5 have
        /// their own backgrounds. For example, rareness 2 sends "3StarsBg" and then "2stars". Any
        /// value outside 1 to 5 sends no rating events, so both rating nodes keep their previous
        /// state.
        /// </summary>
        private void ShowCardInfo([NotNull] CollectedCardInfo card)
        {
            _name.TextRenderer.Text = card.CardName;
            _description.TextRenderer.Text = card.DidYouKnow;

            switch (card.Rareness)
            {
                case 1:
                    RatingBgStates_3StarsBg();
                    RatingStates_1star();
                    break;
                case 2:
                    RatingBgStates_3StarsBg();
                    RatingStates_2stars();
                    break;
                case 3:
                    RatingBgStates_3StarsBg();
                    RatingStates_3stars();
                    break;
                case 4:
                    RatingBgStates_4StarsBg();
                    RatingStates_4stars();
                    break;
                case 5:
                    RatingBgStates_5StarsBg();
                    RatingStates_5stars();
                    break;
            }
        }

        private void SetTextContainerCollectedState([NotNull] GroupCardModel card)
        {
            TextContainer_Collected();
            SetFoundDate(card, _dateFound);
        }

        /// <summary>
        /// A default DateTime equals DateTime.MinValue, so an unset date fails the check and hides
        /// the text. Any later date is shown and formatted by ToFormattedString.
        /// </summary>
        private void SetFoundDate([NotNull] GroupCardModel card, [NotNull] MultilineBitmapTextNode text)
        {
            if (card.CollectedDate > DateTime.MinValue)
            {
                text.Hidden = false;
                text.TextRenderer.Text = card.CollectedDate.ToFormattedString();
            }
            else
            {
                text.Hidden = true;
            }
        }

        #region Scene

        public void RatingBgStates_3StarsBg() { _ratingBgStates.StateMachine.SendEvent(States.N3StarsBg); }

        public void RatingBgStates_4StarsBg() { _ratingBgStates.StateMachine.SendEvent(States.N4StarsBg); }

        public void RatingBgStates_5StarsBg() { _ratingBgStates.StateMachine.SendEvent(States.N5StarsBg); }

        public void ItemStates_NotCollected() { _itemStates.StateMachine.SendEvent(States.NotCollected); }

        public void ItemStates_Collected() { _itemStates.StateMachine.SendEvent(States.Collected); }

        public void TextContainer_Collected() { _textContainer.StateMachine.SendEvent(States.Collected); }

        public void TextContainer_NotCollected() { _textContainer.StateMachine.SendEvent(States.NotCollected); }

        public void RatingStates_HideStar() { _ratingStates.StateMachine.SendEvent(States.HideStar); }

        public void RatingStates_1star() { _ratingStates.StateMachine.SendEvent(States.N1star); }

        public void RatingStates_2stars() { _ratingStates.StateMachine.SendEvent(States.N2stars); }

        public void RatingStates_3stars() { _ratingStates.StateMachine.SendEvent(States.N3stars); }

        public void RatingStates_4stars() { _ratingStates.StateMachine.SendEvent(States.N4stars); }

        public void RatingStates_5stars() { _ratingStates.StateMachine.SendEvent(States.N5stars); }

        public void CloseBtn_Up() { _closeBtn.StateMachine.SendEvent(States.Up); }

        /// <summary>
        /// Parents are resolved before their children: ItemStates before bigViewIcon, TextContainer
        /// before the three texts, and bigViewIcon before bigViewHolder.
        /// </summary>
        protected override void InitializeComponents()
        {
            _ratingBgStates = _sceneObject.FindById<ControlNode>("ratingBgStates");
            _itemStates = _sceneObject.FindById<ControlNode>("ItemStates");
            _textContainer = _sceneObject.FindById<ControlNode>("TextContainer");
            _ratingStates = _sceneObject.FindById<ControlNode>("ratingStates");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _bigViewIcon = _itemStates.FindById<RenderStatesNode>("bigViewIcon");
            _description = _textContainer.FindById<MultilineBitmapTextNode>("description");
            _name = _textContainer.FindById<BitmapTextNode>("name");
            _dateFound = _textContainer.FindById<MultilineBitmapTextNode>("dateFound");
            _bigViewHolder = _bigViewIcon.FindById<ContainerNode>("bigViewHolder");

            base.InitializeComponents();
        }

        /// <summary>
        /// These strings must match the state names in the scene. For example, the star events here
        /// are "1star" and "2stars", not the underscore forms used by other scene objects.
        /// </summary>
        public static class States
        {
            public const string N3StarsBg = "3StarsBg";
            public const string N4StarsBg = "4StarsBg";
            public const string N5StarsBg = "5StarsBg";
            public const string NotCollected = "not_collected";
            public const string Collected = "collected";
            public const string HideStar = "hideStar";
            public const string N1star = "1star";
            public const string N2stars = "2stars";
            public const string N3stars = "3stars";
            public const string N4stars = "4stars";
            public const string N5stars = "5stars";
            public const string Up = "up";
        }

        #endregion
    }
}
