/*
 * Base for every contest panel view. It creates a ContestUiControl through the factory and wires
 * the chest, special chest and extra pick buttons so that each click sets its icon to a static
 * state and shows its tooltip. It also empties the three icon holders. Subclasses override the
 * virtual hooks, which do nothing here. The reward methods set a rank and a reward state on the
 * control, then fill the matching holder with an icon at most once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UserInterface.Contests.Data;
using ZALVETIA.Common.UserInterface.Contests.Panels;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.Collectibles.CardPackages;
using Slots.Common.API.Model.Contests;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Contests
{
    abstract class ContestPanelState: IDisposable
    {
        /// <summary>
        /// These are protected and writable, shared with subclasses.
        /// </summary>
        protected IContestPanelEventHandler EventHandler;
        protected IUiControlFactory UiControlFactory;
        protected IBenefitIconsUiControlFactory BenefitIconsUiControlFactory;
        protected SoundManager SoundManager;

        protected readonly ContestUiControl Panel;
        /// <summary>
        /// SetSettings fills this only after construction, so it is still null while any
        /// constructor runs.
        /// </summary>
        protected ContestsSettingsResponse ContestsSettings { get; private set; }

        protected ContestPanelState(IContestPanelEventHandler eventHandler, IUiControlFactory uiControlFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, SoundManager soundManager)
        {
            EventHandler = eventHandler;
            SoundManager = soundManager;
            UiControlFactory = uiControlFactory;
            BenefitIconsUiControlFactory = benefitIconsUiControlFactory;
            Panel = UiControlFactory.CreateAndInitialize<ContestUiControl>();

            Panel.ChestButton.Clicked += () =>
            {
                Panel.ChestStates_Static();
                Panel.ChestTooltipStates_Appear();
            };
            Panel.SpecialChestButton.Clicked += () =>
            {
                Panel.SpecialChestStates_Static();
                Panel.SpecialChestTooltipStates_Appear();
            };
            Panel.ExtraPickButton.Clicked += () =>
            {
                Panel.ExtraPicks_Static();
                Panel.ExtraPicksTooltipStates_Appear();
            };

            // The holders are emptied so that AddBenefit's empty check lets the first reward icon
            // in.
            Panel.SpecialChestIconHolder.RemoveAllChildren();
            Panel.ChestIconHolder.RemoveAllChildren();
            Panel.ExtraPicksIconHolder.RemoveAllChildren();
        }

        public ContainerNode ContainerNode => Panel;
        /// <summary>
        /// ContestPanel copies this root's bounding rect to size its container.
        /// </summary>
        public ContainerNode RootSceneObject => Panel.SceneRoot;

        public virtual void Update(GameTime time) { }
        public virtual void Init(ContestUserListResponse info) { }
        public virtual void Update(ContestInfo contest, CancellationToken token = default(CancellationToken)) { }
        public virtual void Close() { }
        public virtual bool HandleBack() { return false; }

        public virtual void Dispose()
        {
            Panel.Dispose();
        }

        public void SetSettings(ContestsSettingsResponse contestsSettings)
        {
            ContestsSettings = contestsSettings;
        }

        /// <summary>
        /// For a specific chest, the special rank and the chest name are set, and the icon is
        /// requested by the package TypeId. Otherwise the chest rank is set and the generic contest
        /// icon is requested, because additionalValue stays 0.
        /// </summary>
        public async Task ShowCollectiblesReward(CardPackageTypeInfo packageInfo, int placesTo, bool isSpecificChest)
        {
            if (isSpecificChest)
            {
                Panel.SpecialTooltipRank = placesTo;
                Panel.Rewards_SpecialChest();
                Panel.TooltipChestName = packageInfo.Name;
                await AddBenefit(BenefitIconType.Chest, Panel.SpecialChestIconHolder, packageInfo.TypeId);
            }
            else
            {
                Panel.ChestTooltipRank = placesTo;
                Panel.Rewards_Chest();
                await AddBenefit(BenefitIconType.Chest, Panel.ChestIconHolder);
            }
        }

        /// <summary>
        /// This is not async; it returns AddBenefit's task directly, so the rank and reward state
        /// are set before the caller awaits.
        /// </summary>
        public Task ShowExtraPickReward(int placesTo)
        {
            Panel.ExtraPicksTooltipRank = placesTo;
            Panel.Rewards_ExtraPicks();
            return AddBenefit(BenefitIconType.ExtraPicks, Panel.ExtraPicksIconHolder);
        }

        /// <summary>
        /// The icon is added only when the holder is empty, so repeated calls keep the first icon.
        /// </summary>
        private async Task AddBenefit(BenefitIconType benefitIconType, ContainerNode iconHolder, int additionalValue = 0)
        {
            if (!iconHolder.Children.Any())
            {
                var benefitIcons = await CreateBenefitIcons(benefitIconType, additionalValue);
                iconHolder.AddChild(benefitIcons);
            }
        }

        /// <summary>
        /// With Chest and additionalValue 7, the first case asks for a large benefit icon for 7.
        /// With Chest and 0, the second case returns the contest icon. ExtraPicks passes
        /// additionalValue on, and ShowExtraPickReward leaves it at 0.
        /// </summary>
        private async Task<UiControl> CreateBenefitIcons(BenefitIconType benefitIconType, int additionalValue = 0)
        {
            switch (benefitIconType)
            {
                case BenefitIconType.Chest when additionalValue != 0:
                    return await BenefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Chest,
                        additionalValue, BenefitIconUiControlSize.Large);

                case BenefitIconType.Chest:
                    return await BenefitIconsUiControlFactory.GetContestIconUiControl();

                case BenefitIconType.ExtraPicks:
                    return await BenefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.ExtraPicks, additionalValue, BenefitIconUiControlSize.Large);

            }

            // Reached only for types that have no case above.
            return null;
        }
    }
}
