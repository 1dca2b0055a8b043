/*
 * Supplies sticky icon lists to the re-spin flow from two sources. Queries about chests collected
 * on the current spin go unchanged to the wrapped ISlot409StickyIconsProvider. Scatter and
 * combined queries are built here from two IStickyIconController instances. Each built query runs
 * through the shared Slot409StickyQueryBuilder: initialize, filter by tags where used, filter by
 * slot side, order by position, build, so results come back sorted by position. The scatter tags
 * used here are the giant variants, unlike the plain scatter tags of the other provider.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider
{
    
    public class Slot409RsFromFsStickyIconsProvider : ISlot409StickyIconsProvider
    {
        /// <summary>
        /// Receives every GetNew* call. This class adds nothing to those results, so they depend
        /// entirely on that provider's icon source and spin data.
        /// </summary>
        private readonly ISlot409StickyIconsProvider _rsStickyIconsProvider;
        private readonly Slot409StickyQueryBuilder _queryBuilder;
        private readonly Slot409StickyIconsNameConvention _iconsNameConvention;
        private readonly IStickyIconController _giantStickyIconsController;
        private readonly IStickyIconController _stickyIconsController;
        
        public Slot409RsFromFsStickyIconsProvider(ISlot409StickyIconsProvider rsStickyIconsProvider,
            IStickyIconController giantStickyIconsController, 
            IStickyIconController stickyIconsController,
            Slot409StickyQueryBuilder queryBuilder,
            Slot409StickyIconsNameConvention iconsNameConvention)
        {
            _rsStickyIconsProvider = rsStickyIconsProvider;
            _giantStickyIconsController = giantStickyIconsController;
            _stickyIconsController = stickyIconsController;
            _queryBuilder = queryBuilder;
            _iconsNameConvention = iconsNameConvention;
        }

        /// <summary>
        /// Read from the controller on every access and never cached, so each query sees the icons
        /// the controller holds at call time.
        /// </summary>
        private IEnumerable<Slot409StickyIconUiControl> Chests =>
            _stickyIconsController.GetIcons<Slot409StickyIconUiControl>();
        
        private IEnumerable<Slot409StickyIconUiControl> Scatters =>
            _giantStickyIconsController.GetIcons<Slot409StickyIconUiControl>();
        
        /// <summary>
        /// Returns the same result as GetAllChestsAndScatters. Here "all icons" means only the
        /// tagged chests and giant scatters, not every icon the controllers hold.
        /// </summary>
        public IList<Slot409StickyIconUiControl> GetAllIcons(string slotSide = "Regular")
        {
            return GetAllChestsAndScatters(slotSide);
        }

        public IList<Slot409StickyIconUiControl> GetNewBlackChests(string slotSide = "Regular")
        {
            return _rsStickyIconsProvider.GetNewBlackChests(slotSide);
        }

        public IList<Slot409StickyIconUiControl> GetNewBrownChests(string slotSide = "Regular")
        {
            return _rsStickyIconsProvider.GetNewBrownChests(slotSide);
        }

        /// <summary>
        /// Unlike the combined queries, no tag filter is applied, so every icon held by the giant
        /// controller that matches the slot side is returned.
        /// </summary>
        public IList<Slot409StickyIconUiControl> GetScatters(string slotSide = "Regular")
        {
            return _queryBuilder
                .InitializeIcons(this.Scatters)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetNewWhiteChests(string slotSide = "Regular")
        {
            return _rsStickyIconsProvider.GetNewWhiteChests(slotSide);
        }

        public IList<Slot409StickyIconUiControl> GetBrownBlackChestsAndScatters(string slotSide = "Regular")
        {
            // Union yields chests first, then scatters, and drops any item equal to one already
            // yielded, so an icon present in both controllers appears once. The tag list then
            // leaves out white chests.
            return _queryBuilder
                .InitializeIcons(Chests.Union(Scatters))
                .FilterByTags(_iconsNameConvention.ScatterBlueGiant,
                    _iconsNameConvention.ScatterGreenGiant,
                    _iconsNameConvention.ScatterWhiteGiant,
                    _iconsNameConvention.BrownChest,
                    _iconsNameConvention.BlackChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetAllChestsAndScatters(string slotSide = "Regular")
        {
            // Same pipeline as GetBrownBlackChestsAndScatters, with the white chest tag added to
            // the filter.
            return _queryBuilder
                .InitializeIcons(Chests.Union(Scatters))
                .FilterByTags(_iconsNameConvention.ScatterBlueGiant,
                    _iconsNameConvention.ScatterGreenGiant,
                    _iconsNameConvention.ScatterWhiteGiant,
                    _iconsNameConvention.WhiteChest,
                    _iconsNameConvention.BrownChest,
                    _iconsNameConvention.BlackChest)
                .FilterBySlotSide(slotSide)
                .OrderByPosition()
                .Build();
        }

        public IList<Slot409StickyIconUiControl> GetNewBrownAndBlackChests(string slotSide = "Regular")
        {
            return _rsStickyIconsProvider.GetNewBrownAndBlackChests(slotSide);
        }

        public IList<Slot409StickyIconUiControl> GetNewChests(string slotSide = "Regular")
        {
            return _rsStickyIconsProvider.GetNewChests(slotSide);
        }
    }
}
