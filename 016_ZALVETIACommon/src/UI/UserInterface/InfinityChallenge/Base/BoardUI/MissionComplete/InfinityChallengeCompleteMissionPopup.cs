/*
 * Shows the popup that announces a completed mission, with a title, a badge image and a regular or
 * mega layout. The base InitializeData must run before anything else: it stores the image manager
 * and gets a load helper, picks the layout, writes the title and starts loading the badge. The
 * base chooses the layout through two abstract hooks, which the concrete class turns into
 * "regular" or "mega" events on the scene root. The back button closes the popup with result true.
 * Disposing cancels any pending badge load and disposes the load helper.
 */
using System.Threading;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.MissionComplete
{
    [DynamicSceneResourceAttribute("{InfinityCommon}/CompleteMissionPopup/sceneCompleteMissionPopup.object")]
    public class InfinityChallengeCompleteMissionPopup : InfinityChallengeCompleteMissionPopupBase
    {
        protected ControlNode _sceneCompleteMissionPopupRoot;
        protected ControlNode _card;
        protected ControlNode _popup_bounds;
        protected ButtonNode _backBtn;
        protected ContainerNode _placeholderIcon;
        protected BitmapTextNode _missionTitle;
        protected ButtonNode _closeBtn;

        protected override BitmapTextNode MissionTitle
        {
            get { return _missionTitle; }
        }

        protected override ContainerNode PlaceholderIcon
        {
            get { return _placeholderIcon; }
        }

        public InfinityChallengeCompleteMissionPopup(ContainerNode node) : base(node)
        {
           
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Closes with true as the popup's bool result.
            _backBtn.Clicked += () =>
            {
                Close(true);
            };
        }

        /// <summary>
        /// Implements the base's layout hooks by sending the matching event to the root state
        /// machine.
        /// </summary>
        protected override void SceneCompleteMissionPopupMega()
        {
            SceneCompleteMissionPopupRoot_Mega();
        }

        protected override void SceneCompleteMissionPopupRegular()
        {
            SceneCompleteMissionPopupRoot_Regular();
        }
        public void SceneCompleteMissionPopupRoot_Regular()
        {
            _sceneCompleteMissionPopupRoot.StateMachine.SendEvent(InfinityChallengeCompleteMissionPopup.States.Regular);
        }
        public void SceneCompleteMissionPopupRoot_Mega()
        {
            _sceneCompleteMissionPopupRoot.StateMachine.SendEvent(InfinityChallengeCompleteMissionPopup.States.Mega);
        }
        public void Card_Show()
        {
            _card.StateMachine.SendEvent(InfinityChallengeCompleteMissionPopup.States.Show);
        }
        public void Card_Hide()
        {
            _card.StateMachine.SendEvent(InfinityChallengeCompleteMissionPopup.States.Hide);
        }
        public void BackBtn_Up()
        {
            _backBtn.StateMachine.SendEvent(InfinityChallengeCompleteMissionPopup.States.Up);
        }
        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(InfinityChallengeCompleteMissionPopup.States.Up);
        }

        public static class States
        {
            public const string Regular = "regular";
            public const string Mega = "mega";
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Up = "up";
        }

        /// <summary>
        /// Every widget except the root's direct children is searched under card, so card is looked
        /// up before them.
        /// </summary>
        protected override void InitializeComponents()
        {
            _sceneCompleteMissionPopupRoot = _sceneObject.FindById<ControlNode>("sceneCompleteMissionPopupRoot");
            _card = _sceneCompleteMissionPopupRoot.FindById<ControlNode>("card");
            _popup_bounds = _sceneCompleteMissionPopupRoot.FindById<ControlNode>("popup_bounds");
            _backBtn = _card.FindById<ButtonNode>("backBtn");
            _placeholderIcon = _card.FindById<ContainerNode>("PlaceholderIcon");
            _missionTitle = _card.FindById<BitmapTextNode>("missionTitle");
            _closeBtn = _card.FindById<ButtonNode>("CloseBtn");
            
            base.InitializeComponents();
        }
    }

    /// <summary>
    /// Holds the data flow for mission-complete popups; concrete classes supply the title node, the
    /// icon holder and the two layout events.
    /// </summary>
    public abstract class InfinityChallengeCompleteMissionPopupBase :
        PopupV3<bool>, IInfinityChallengeCompleteMissionPopup<bool>
    {
        /// <summary>
        /// imageManager must not be null, since the load helper is taken from it right away. A null
        /// or empty missionType sends no layout event, so the scene keeps whatever state it starts
        /// in. name must be non-null because of ToUpper.
        /// </summary>
        public void InitializeData(string imageUrl, string name, string missionType, IChallengesImageManager imageManager)
        {
            _imageManager = imageManager;
            _loadImageHelper = _imageManager.GetLoadImageHelper();
            
            if (string.IsNullOrEmpty(missionType) == false)
            {
                // Unknown is passed as the fallback. Whatever value comes back, anything other
                // than MegaMission selects the regular layout.
                SetPopupType(missionType.ParseValuedEnum(InfinityChallengeSpinOption.Unknown));
            }
            
            MissionTitle.TextRenderer.Text = name.ToUpper();
            LoadBadge(imageUrl);
        }

        private CancellationTokenSource _tokenSourceLoadImage = new CancellationTokenSource();
        /// <summary>
        /// Suffix put in place of ".png" so that the medium-size badge is requested.
        /// </summary>
        private const string ImageNameEnd = "_medium.png";
        private IChallengesImageManager _imageManager;
        private Slots.Common.Images.LoadImageHelper _loadImageHelper;

        protected abstract BitmapTextNode MissionTitle { get; }
        protected abstract ContainerNode PlaceholderIcon { get; }
        
        protected abstract void SceneCompleteMissionPopupMega();
        protected abstract void SceneCompleteMissionPopupRegular();
        
        protected InfinityChallengeCompleteMissionPopupBase(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// Returns true without closing, so a back press is consumed and the popup stays open.
        /// </summary>
        public override bool OnNavigateBack()
        {
            return true;
        }

        /// <summary>
        /// Only MegaMission chooses the mega layout. Every other value, including Unknown, falls to
        /// regular.
        /// </summary>
        private void SetPopupType(InfinityChallengeSpinOption type)
        {
            if (type == InfinityChallengeSpinOption.MegaMission)
            {
                SceneCompleteMissionPopupMega();
            }
            else
            {
                SceneCompleteMissionPopupRegular();
            }
        }

        private void LoadBadge(string imageUrl)
        {
            // Every ".png" in the string is replaced. For example, "icons/star.png" becomes
            // "icons/star_medium.png". A URL without ".png" passes through unchanged.
            imageUrl = imageUrl.Replace(".png", ImageNameEnd);
            // The previous token is cancelled before a new one is made, so a load still running
            // from an earlier call is told to stop. Only the latest request keeps a live token.
            _tokenSourceLoadImage.Cancel();
            _tokenSourceLoadImage = new CancellationTokenSource();
            if (string.IsNullOrEmpty(imageUrl) == false)
            {
                // The load is started but not awaited. InitializeData returns before the image
                // arrives, and an empty URL leaves the placeholder as it is.
                _loadImageHelper.LoadImageAsync(PlaceholderIcon, _imageManager.GetFullImagePath(imageUrl),
                    false, _tokenSourceLoadImage.Token);
            }
        }
        
        /// <summary>
        /// Cancels a pending badge load and disposes the helper. The helper is null-checked because
        /// InitializeData may never have run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tokenSourceLoadImage.Cancel();
                _loadImageHelper?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
