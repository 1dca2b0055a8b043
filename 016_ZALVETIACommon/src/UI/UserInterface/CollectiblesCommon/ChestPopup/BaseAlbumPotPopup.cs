using Evtero.Scene.V3;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.Model.Collectibles.Models;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UserInterface.Collectibles.Chest;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    /// <summary>
    /// The album's chest popup: its summary pages in the chest popups' swipe table, closing with
    /// the view to open next. The album's scene fills in what each part shows.
    /// </summary>
    public abstract class BaseAlbumPotPopup : CollectiblesChestPopupBase<AlbumPotSummaryUiControl, ChestCloseResult>
    {
        protected bool _isTutorialPot;

        protected BaseAlbumPotPopup(ContainerNode node, ScreenManager screenManager, CollectibleChestPageFactory pageFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory) : base(node, screenManager, pageFactory)
        {
            BenefitIconsUiControlFactory = benefitIconsUiControlFactory;
        }

        /// <summary>
        /// Makes the benefit icons the popup shows (the star converter's chest).
        /// </summary>
        protected IBenefitIconsUiControlFactory BenefitIconsUiControlFactory { get; }

        /// <summary>
        /// Whether the chest holds an ace card, which keeps the popup open against back navigation.
        /// </summary>
        public bool AceCardExists { get; set; }

        /// <summary>
        /// The scene's buttons get their handlers once the nodes are found.
        /// </summary>
        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            InitializeButtons();
        }

        protected abstract void InitializeButtons();

        protected abstract ContainerNode GetPotHolder();

        protected abstract ContainerNode GetItemImageBounds();

        protected abstract ContainerNode GetAnimationHolder();

        protected abstract BitmapTextNode GetSparesBalanceText();

        public abstract void InitSummaryScroll(int summaryPageCount);

        public abstract void ShowSummaryArrows();

        public abstract void ArrowAnimationShow();

        public abstract void ShowMoreItems();

        public abstract void ShowTutorial();

        public abstract void SetCardsCount(int value);

        public abstract void SetChestTitle(string name);

        public abstract void SetChestType(int chestType);

        public abstract void SetRareness(int starCount);

        public abstract void SetPotSource(CollectiblesTriggerType triggerType);

        public abstract void SetStarBalance(int starBalance);

        public abstract void SetButtonState(ChestStarConverterInfo chestStarConverterInfo, ChestType chestState);

        public abstract void SetInitTutorialIndicationState(int groupState);

        public abstract void SetWalkthoughtItemName(string name);

        public abstract void SetPhoenixState();

        public abstract void DisableCloseButton();

        public abstract void SparesAnimationShow();

        public abstract void SparesAnimationMiddle();

        public abstract void SparesAnimationRight();

        public abstract void SparesAnimationPhoenix();
    }
}
