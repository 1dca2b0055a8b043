/*
 * Keeps the latest bowl progression for each bowl color and decides whether it comes from the
 * current spin response or from the start-game (restore) response. Every getter writes into one
 * shared dictionary through AddOrUpdateData and returns that same instance, so a caller that keeps
 * the result sees later updates. A color missing from a response keeps its earlier entry, so
 * progress carries over spins that report only one bowl.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Providers
{
    using Api.Dto.Spin;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Progression;
    using System.Collections.Generic;

    public class Slot442BowlDataProvider
    {
        private readonly IResponseProvider<Slot442MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot442MaasSpinModel> _spinResponseProvider;
        /// <summary>
        /// Keyed by bowl color, with one entry per color holding whichever model object was written
        /// last.
        /// </summary>
        private Dictionary<Slot442BowlColor, Slot442MilestoneBowlProgressionModel> _milestonesCache;

        public Slot442BowlDataProvider(
            IResponseProvider<Slot442MaasStartGameModel> startGameResponseProvider,
            IResponseProvider<Slot442MaasSpinModel> spinResponseProvider)
        {
            _startGameResponseProvider = startGameResponseProvider;
            _spinResponseProvider = spinResponseProvider;
            _milestonesCache = new Dictionary<Slot442BowlColor, Slot442MilestoneBowlProgressionModel>();
        }

        public Dictionary<Slot442BowlColor, Slot442MilestoneBowlProgressionModel> GetMilestones()
        {
            // A spin with milestones takes precedence; after a spin without milestones the cached
            // progress is kept, and restored data is used before any spin or when nothing is cached.
            if (_spinResponseProvider.Current?.Milestones != null)
            {
                return GetSpinMilestonesData();
            }

            if (_spinResponseProvider.Current != null && _milestonesCache.Count > 0)
            {
                return _milestonesCache;
            }

            return GetRestoreMilestonesData();
        }

        public Dictionary<Slot442BowlColor, Slot442MilestoneBowlProgressionModel> GetRestoreMilestonesData()
        {
            // Current is read without a null check, so the start-game response must exist before
            // this runs; a missing Milestones block or color leaves the cache as it was.
            AddOrUpdateData(_startGameResponseProvider.Current.Milestones?.GreenBowlProgression);
            AddOrUpdateData(_startGameResponseProvider.Current.Milestones?.OrangeBowlProgression);

            return _milestonesCache;
        }

        public Dictionary<Slot442BowlColor, Slot442MilestoneBowlProgressionModel> GetSpinMilestonesData()
        {
            // Example: the cache holds green from restore and the spin reports only orange, so
            // green stays and orange is added.
            AddOrUpdateData(_spinResponseProvider.Current.Milestones?.GreenBowlProgression);
            AddOrUpdateData(_spinResponseProvider.Current.Milestones?.OrangeBowlProgression);

            return _milestonesCache;
        }

        public Dictionary<Slot442BowlColor, Slot442MilestoneBowlProgressionModel> GetMilestoneCache()
        {
            return _milestonesCache;
        }

        /// <summary>
        /// Null models are ignored; otherwise the entry for model.Color is created or replaced by
        /// this object, so a duplicate color overwrites instead of throwing.
        /// </summary>
        private void AddOrUpdateData(Slot442MilestoneBowlProgressionModel model)
        {
            if (model == null)
            {
                return;
            }

            if (!_milestonesCache.ContainsKey(model.Color))
            {
                _milestonesCache.Add(model.Color, model);
                return;
            }

            _milestonesCache[model.Color] = model;
        }
    }
}
