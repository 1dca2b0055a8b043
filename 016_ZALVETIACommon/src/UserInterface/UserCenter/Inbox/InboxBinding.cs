/*
 * Builds inbox list cells and links each cell to the strategy for the entity it shows. The mapping
 * picks and builds the control for an entity's type. SetDataInternal records which entity a cell
 * now shows and makes sure that entity has a strategy. GetStrategy(item) lets click handlers go
 * from a cell to that strategy. Strategies are cached per entity, so a reused cell or a re-shown
 * entity gets the same strategy.
 */
using System;
using System.Collections.Generic;
using Evtero.MVC;
using Slots.Common.Entities.Inbox;
using ZALVETIA.Common.UI.Model.Inbox;
using ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox.InboxUiControls;
using Index = Evtero.MVC.Index;

namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// Makes the inbox list's cells: the mapping names and makes the control for each entity's
    /// type, and each shown entity gets its handling strategy from the factory, which the cell's
    /// clicks hand on (the cells' own click events are handed on as the binding's). An entity keeps its strategy while the list shows it.
    /// </summary>
    public class InboxBinding : DataViewBinding
    {
        /// <summary>
        /// Called once per entity, on that entity's first lookup; later lookups take the cached
        /// result from _strategies.
        /// </summary>
        private readonly IListItemHandlingStrategiesFactory _strategiesFactory;

        private readonly IInboxUiControlsMapping _uiControlsMapping;

        /// <summary>
        /// Keyed by the entity itself using the entity's equality, so two entities that compare
        /// equal share one strategy.
        /// </summary>
        private readonly Dictionary<IInboxEntity, IInboxItemHandlingStrategy> _strategies =
            new Dictionary<IInboxEntity, IInboxItemHandlingStrategy>();

        /// <summary>
        /// Holds the entity each cell was last given; a recycled cell's entry is overwritten by its
        /// next SetDataInternal.
        /// </summary>
        private readonly Dictionary<IScrollItem, IInboxEntity> _shownEntities = new Dictionary<IScrollItem, IInboxEntity>();

        public InboxBinding(IListItemHandlingStrategiesFactory strategiesFactory, IInboxUiControlsMapping uiControlsMapping)
        {
            _strategiesFactory = strategiesFactory;
            _uiControlsMapping = uiControlsMapping;
        }

        public event Action<IInboxItemHandlingStrategy> ApplyClicked;
        public event Action<IInboxItemHandlingStrategy> AcceptClicked;
        public event Action<IInboxItemHandlingStrategy> IgnoreClicked;
        public event Action<IInboxItemHandlingStrategy> SendCoinsClicked;
        public event Action<IInboxItemHandlingStrategy> CollectClicked;
        public event Action<IInboxItemHandlingStrategy> CollectAllClicked;
        public event Action<IInboxItemHandlingStrategy> CollectAllAndGiftBackBtnClicked;
        public event Action<IInboxItemHandlingStrategy, bool> DropDownBoxStateChanged;
        public event Action<IInboxItemHandlingStrategy> UserProfileDetailsButtonClicked;
        public event Action<IInboxItemHandlingStrategy> CollectAndGiftBackBtnClicked;
        public event Action<IInboxItemHandlingStrategy> OnBuyPersonalOfferButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnOpenPackageButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnAcceptAllButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCollectCashbackBonusButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCashbackPromoGoToPaymentPageButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCashbackPromoCountdownCompleted;
        public event Action<IInboxItemHandlingStrategy> OnConvertTicketsButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCollectTicketsButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnExtraPicksClaimButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnCollectXmasBonusButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnPlayVideoAdsButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnActivateBombStrikeBonusButtonClicked;
        public event Action<IInboxItemHandlingStrategy> OnBarClaimClicked;
        public event Action<IInboxItemHandlingStrategy> OnOpenCraftingBoxButtonClicked;

        /// <summary>
        /// The handling strategy of the entity that a cell shows, or null when it shows none.
        /// </summary>
        public IInboxItemHandlingStrategy GetStrategy(IScrollItem item)
        {
            // A cell that has not been given data yet is not a key here, so it gets null and no
            // strategy is created for it.
            return _shownEntities.TryGetValue(item, out var entity) ? GetStrategy(entity) : null;
        }

        private IInboxItemHandlingStrategy GetStrategy(IInboxEntity entity)
        {
            // The strategy is created on first lookup and stored, so every later lookup for this
            // entity returns the same instance.
            if (!_strategies.TryGetValue(entity, out var strategy))
            {
                strategy = _strategiesFactory.Create(entity);
                _strategies[entity] = strategy;
            }

            return strategy;
        }

        protected override Type DataTypeToItemType(Type type, Index index)
        {
            // A null data type yields no control type without asking the mapping; otherwise the
            // mapping's answer, null included, is used as it is.
            return type == null ? null : _uiControlsMapping.GetUiControlType(type);
        }

        protected override IScrollItem CreateItemByType(Type type)
        {
            var item = _uiControlsMapping.CreateUiControl(type);
            // Of the controls' events, only the Xmas bonus control's click is wired here, once per
            // created control; the binding re-raises it with the control's strategy.
            if (item is IXmasMapRewardBonusUiControl xmasBonus)
            {
                xmasBonus.OnCollectXmasBonusButtonClicked += strategy => OnCollectXmasBonusButtonClicked?.Invoke(strategy);
            }

            return item;
        }

        protected override void SetDataInternal(IScrollItem item, Index index, object data, int role)
        {
            // The cast requires data to be an IInboxEntity, and it must be non-null because it
            // becomes a dictionary key below.
            var entity = (IInboxEntity)data;
            _shownEntities[item] = entity;
            // Creates the strategy now, if needed, so a click on this cell finds it already
            // cached; role is not used.
            GetStrategy(entity);
        }
    }
}
