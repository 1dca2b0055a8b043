/*
 * Answers sticky icon queries for re-spins from a single IStickyIconController and uses the
 * current spin response to tell which chests are new. Each GetNew* method first collects the
 * positions of chests of the requested types from the response's CollectedChestsOnSpin. It then
 * narrows the controller's icons to those positions and to the matching chest tags, so an icon
 * must both sit at a collected position and carry the right tag. The other queries filter by tag
 * only. Every query goes through the shared Slot409StickyQueryBuilder, and all except GetAllIcons
 * end sorted by position.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider
{
    public class Slot409RsStickyIconsProvider : ISlot409StickyIconsProvider
    {
        private readonly Slot409StickyQueryBuilder _queryBuilder;
        private readonly Slot409StickyIconsNameConvention _iconsNameConvention;
        private readonly IStickyIconController _stickyIconsController;
        /// <summary>
        /// Supplies the spin response. Its Current value is read each time a "new chest" query
        /// runs, so results follow the latest response.
        /// </summary>
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;


        /// <summary>
        /// Read again from the controller on each access and never cached.
        /// </summary>
        private IEnumerable<Slot409StickyIconUiControl> Icons =>
            _stickyIconsController.GetIcons<Slot409StickyIconUiControl>();

        public Slot409RsStickyIconsProvider(Slot409StickyQueryBuilder queryBuilder,
            Slot409StickyIconsNameConvention iconsNameConvention,
            IStickyIconController stickyIconsController,
            IResponseProvider<Slot409MaasSpinModel> spinModel)
        {
            _queryBuilder = queryBuilder;
            _iconsNameConvention = iconsNameConvention;
            _stickyIconsController = stickyIconsController;
            _spinModel = spinModel;
        }
        
        /// <summary>
        /// The only query here with neither a tag filter nor ordering. It returns every icon that
        /// matches the slot side, in whatever order the builder leaves them.
        /// </summary>
        public IList<Slot409StickyIconUiControl> GetAllIcons(string slotSide = "Regular")
        {
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterBySlotSide(slotSide)
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetNewBlackChests(string slotSide = "Regular")
        {
            // Materialized to an array so the position filter gets a fixed set of positions, read
            // from the response once.
            var iconsIndexes = GetNewChestsPosition(Slot409ChestType.Black).ToArray();
            // The position filter comes before the tag filter and both must pass. An icon at a
            // collected black-chest position that is not tagged as a black chest is dropped.
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterByPositions(iconsIndexes)
                .FilterByTags(_iconsNameConvention.BlackChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetNewBrownChests(string slotSide = "Regular")
        {
            var iconsIndexes = GetNewChestsPosition(Slot409ChestType.Brown).ToArray();
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterByPositions(iconsIndexes)
                .FilterByTags(_iconsNameConvention.BrownChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetScatters(string slotSide = "Regular")
        {
            // Uses the plain scatter tags, not the giant variants used by the other provider.
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterByTags(_iconsNameConvention.ScatterGreen, _iconsNameConvention.ScatterBlue, _iconsNameConvention.ScatterWhite)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetNewWhiteChests(string slotSide = "Regular")
        {
            var iconsIndexes = GetNewChestsPosition(Slot409ChestType.White).ToArray();
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterByPositions(iconsIndexes)
                .FilterByTags(_iconsNameConvention.WhiteChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetBrownBlackChestsAndScatters(string slotSide = "Regular")
        {
            // Same as GetAllChestsAndScatters without the white chest tag.
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterByTags(_iconsNameConvention.ScatterGreen,
                    _iconsNameConvention.ScatterBlue, 
                    _iconsNameConvention.ScatterWhite, 
                    _iconsNameConvention.BrownChest,
                    _iconsNameConvention.BlackChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetAllChestsAndScatters(string slotSide = "Regular")
        {
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterByTags(_iconsNameConvention.ScatterGreen,
                    _iconsNameConvention.ScatterBlue, 
                    _iconsNameConvention.ScatterWhite, 
                    _iconsNameConvention.BrownChest,
                    _iconsNameConvention.WhiteChest,
                    _iconsNameConvention.BlackChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetNewBrownAndBlackChests(string slotSide = "Regular")
        {
            // Union drops duplicate positions, so a position listed for both Brown and Black is
            // passed to the filter once. The tag filter then keeps only brown or black chests at
            // those positions.
            var iconsIndexes = GetNewChestsPosition(Slot409ChestType.Brown)
                .Union(GetNewChestsPosition(Slot409ChestType.Black))
                .ToArray();
            
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterByPositions(iconsIndexes)
                .FilterByTags(_iconsNameConvention.BrownChest,
                    _iconsNameConvention.BlackChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetNewChests(string slotSide = "Regular")
        {
            var iconsIndexes = GetNewChestsPosition(Slot409ChestType.Brown)
                .Union(GetNewChestsPosition(Slot409ChestType.Black))
                .Union(GetNewChestsPosition(Slot409ChestType.White))
                .ToArray();
            
            return _queryBuilder
                .InitializeIcons(this.Icons)
                .FilterByPositions(iconsIndexes)
                .FilterByTags(_iconsNameConvention.BrownChest,
                    _iconsNameConvention.BlackChest,
                    _iconsNameConvention.WhiteChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        /// <summary>
        /// Filters the current response's collected chests by type and takes their positions.
        /// ToList runs the query immediately, so the returned list reflects the response at call
        /// time even if Current changes later. Example: collected [(Brown, A), (Black, B), (Brown,
        /// C)] with chestType Brown yields [A, C].
        /// </summary>
        private IEnumerable<IconIndex> GetNewChestsPosition(Slot409ChestType chestType)
        {
            return _spinModel.Current.ChestRewards.CollectedChestsOnSpin
                .Where(c => c.Type == chestType)
                .Select(c => c.Position)
                .ToList();
        }
    }
}
