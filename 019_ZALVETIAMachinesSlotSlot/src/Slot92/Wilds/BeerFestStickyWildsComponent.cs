/*
 * Runs sticky wilds for the sticky free-spins mode: wilds that land stay in place as separate
 * sticky icon entities for the rest of the free spins. CheckIconForWild records each new wild
 * position once, creates a hidden sticky entity there and collects the stopped long-wild anchor
 * entity. FeatureAnimation then animates those anchors, reveals the sticky entities and plays
 * their animation. Two StickyWildSystem instances are registered once when sticky free spins start
 * or are restored at game init, and unregistered, along with all sticky entities and positions,
 * when free spins end. At the end of free spins the drawable values of long icons in the view are
 * also re-laid.
 */
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.LongIcons;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Entities;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot92.Wilds
{
    internal class BeerFestStickyWildsComponent : BeerFestBaseWildsComponent
    {
        private const int StickyWildIconIndex = 29;
        private const int StickyWildSystemUpdateOrder = 101;

        /// <summary>
        /// Reel and row pairs of wilds that already have a sticky entity; each pair is added only
        /// once, so a wild is never made sticky twice.
        /// </summary>
        private readonly List<Tuple<int, int>> _stickyPositions = new List<Tuple<int, int>>();
        /// <summary>
        /// Stopped long-wild anchor entities collected by CheckIconForWild for the next
        /// FeatureAnimation.
        /// </summary>
        private readonly List<Entity> _entitiesToTransform = new List<Entity>();

        private StickyWildSystem _antiAccelerationSystem;
        private StickyWildSystem _antiBreakingSystem;
        /// <summary>
        /// Duration of the sticky icon's unnamed action in milliseconds, read in Initialize.
        /// </summary>
        private int _stickyTransformationDuration;
        /// <summary>
        /// Guards registration so the two systems are registered and unregistered at most once per
        /// free-spins session.
        /// </summary>
        private bool _isRegistered;
        private ResponseWrapper _responseWrapper;
        private IGraphicsSlotParams _slotParams;

        private Evtero.Entities.Index _visibleIdx;


        public override void Load(LoadContext context)
        {
            base.Load(context);

            _responseWrapper = context.ResponseWrapper;
            _slotParams = context.SlotParams;
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.EndOfFreeSpins.Exited += RemoveStickyWilds;
            GameStateMachine.InitGame.ParamedEntering += RestoreStickyWilds;
            GameStateMachine.ScatterToFreeSpin.Triggered += FreeSpinToMakeRequestOnTriggered;
        }

        /// <summary>
        /// The steps run in order: anchors switch to the long wild drawable and animate, wait
        /// _duration, the hidden sticky entities become visible and animate, wait the sticky
        /// transformation duration, then all animations stop.
        /// </summary>
        protected override async Task FeatureAnimation(List<Entity> entities, SpinResponse response)
        {
            foreach (var entity in _entitiesToTransform)
            {
                entity.Set(_drawIdx, LongIconLineUtils.GetLongIconIndex(WildIndex));
                _reelEngine.StartAnimation(entity, string.Empty);
            }

            // Cancellation is checked before each wait, and returning early leaves the animations
            // started so far running and the anchor list uncleared.
            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {

                return;
            }

            await GameTimer.Wait(_duration);

            foreach (var entity in entities)
            {
                entity.Set(_visibleIdx, true);
                _reelEngine.StartAnimation(entity, string.Empty);
            }

            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {

                return;
            }

            await GameTimer.Wait(_stickyTransformationDuration);

            foreach (var entity in entities)
            {
                _reelEngine.StopAnimation(entity, string.Empty);
            }

            foreach (var entity in _entitiesToTransform)
            {
                _reelEngine.StopAnimation(entity, string.Empty);
            }

            _entitiesToTransform.Clear();
        }

        protected override void CheckIconForWild(IReadOnlyList<List<int>> viewReels, int i, int j,
            List<Entity> entities)
        {
            // Cells that are not the sticky wild, or already hold a sticky entity, add nothing.
            if (viewReels[i][j] != WildIndex ||
                _stickyPositions.Any(position => position.Item1 == i && position.Item2 == j))
            {
                return;
            }

            var tuple = new Tuple<int, int>(i, j);
            // The position is recorded even when no entity could be created, so the cell is not
            // tried again on later spins.
            _stickyPositions.Add(tuple);

            var entity = _reelEngine.CreateStickyWildIconEntity(tuple.Item1, tuple.Item2,
                StickyWildIconIndex);
            if (entity != null)
            {
                // The new sticky entity starts hidden and is revealed later in FeatureAnimation.
                entity.Set(_visibleIdx, false);
                entities.Add(entity);
            }

            var stopedEntity = _reelEngine.GetStopedEntity(i, j);
            if (stopedEntity == null)
            {
                return;
            }

            var drawableIndex = stopedEntity.Get<int>(_drawIdx);
            // A value of the long wild's base index plus one marks the lower cell of a long wild,
            // so the row above is read to reach its anchor; for example a wild at row 2 showing
            // base+1 looks at row 1.
            if (drawableIndex == LongIconLineUtils.GetLongIconIndex(WildIndex) + 1)
            {
                stopedEntity = _reelEngine.GetStopedEntity(i, j - 1);
                if (stopedEntity == null)
                {
                    return;
                }

                drawableIndex = stopedEntity.Get<int>(_drawIdx);
            }

            // Only an entity that shows the long wild's base index, the anchor, is queued for
            // transformation.
            if (drawableIndex == LongIconLineUtils.GetLongIconIndex(WildIndex))
            {
                _entitiesToTransform.Add(stopedEntity);
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // The empty-string action key matches the one passed to StartAnimation and
            // StopAnimation for these entities.
            _stickyTransformationDuration = (int) _gameEnvironment.IconModel.Icon(StickyWildIconIndex, true)
                .GetActions()[string.Empty].DurationInMilliseconds;

            // Both systems use the same update order and only start acting once registered in
            // RegisterStickyWilds.
            _antiAccelerationSystem = new StickyWildSystem(_gameEnvironment.ReelEngine.EntitiesEngine,
                ReelsEngine.Components.ComponentNames.AccelerationInterpolate);
            _antiAccelerationSystem.UpdateOrder = StickyWildSystemUpdateOrder;

            _antiBreakingSystem = new StickyWildSystem(_gameEnvironment.ReelEngine.EntitiesEngine,
                ReelsEngine.Components.ComponentNames.BrakingCalculationInfo);
            _antiBreakingSystem.UpdateOrder = StickyWildSystemUpdateOrder;

            // Looked up after base.Initialize, which the _reelEngine reference here relies on.
            _visibleIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.Visible);
        }

        private void RestoreStickyWilds(SpinResponse current, SpinResponse previous)
        {
            // Restoring only applies when the resumed response is in the sticky free-spins mode.
            if (BeerFestUtils.GetFreeSpinsType(current) != FreeSpinsType)
            {
                return;
            }

            RegisterStickyWilds();

            var indexes = _responseWrapper.GameResponse.lastSpinResult.restoredIconsIndexes;
            if (indexes != null)
            {
                var list = indexes.Select(Convert.ToInt32).ToList();
                foreach (var iconIndex in list)
                {
                    // Restored indexes are flat and row-major over the slot columns, for example
                    // with 5 columns index 12 gives reel 2 and row 2.
                    var j = iconIndex / _slotParams.SlotColumns;
                    var i = iconIndex % _slotParams.SlotColumns;
                    var tuple = new Tuple<int, int>(i, j);
                    _stickyPositions.Add(tuple);

                    // Restored sticky entities are created without the hidden flag used for new
                    // wilds, and no anchor is queued.
                    _reelEngine.CreateStickyWildIconEntity(tuple.Item1, tuple.Item2,
                        StickyWildIconIndex);
                }
            }
        }

        protected override void EndOfFreeSpinsOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            base.EndOfFreeSpinsOnParamedExited(current, previous);

            var viewReels = current.ViewReels;
            var longsIconsIndexes =
                _slotParams.LongIcons.Select(icon => icon.IconIndex).ToList();

            for (var i = 0; i < viewReels.Count; i++)
            {
                // The first and last rows are skipped because each check needs a neighbour above
                // and below.
                for (var j = 1; j < viewReels[i].Count - 1; j++)
                {
                    var iconIndex = viewReels[i][j];
                    if (!longsIconsIndexes.Contains(iconIndex))
                    {
                        continue;
                    }

                    var upperIconIndex = viewReels[i][j - 1];
                    var lowestIconIndex = viewReels[i][j + 1];

                    // Only a long icon that differs from both neighbours is re-laid; one already
                    // paired with a neighbour is left as it is.
                    if (iconIndex == lowestIconIndex || iconIndex == upperIconIndex)
                    {
                        continue;
                    }

                    var topStopedEntity = _reelEngine.GetStopedEntity(i, j);
                    if (topStopedEntity == null)
                    {
                        continue;
                    }

                    // When the icon above is the wild, this cell is cleared with -1 and the anchor
                    // moves to the row above, carrying this icon's long index.
                    if (upperIconIndex == WildIndex)
                    {
                        var ancorEntityOffset = -1;

                        var ancorStopedEntity = _reelEngine.GetStopedEntity(i, j + ancorEntityOffset);
                        topStopedEntity.Set(_drawIdx, -1);
                        ancorStopedEntity.Set(_drawIdx, LongIconLineUtils.GetLongIconIndex(iconIndex));

                        // In this branch the upper icon is the wild, so when the wild is a long
                        // icon, row j - 2 is cleared and row j - 3 gets the ordinary icon's long
                        // index.
                        if (longsIconsIndexes.Contains(upperIconIndex))
                        {
                            var stopedEntity = _reelEngine.GetStopedEntity(i, j + ancorEntityOffset - 1);
                            stopedEntity?.Set(_drawIdx, -1);

                            stopedEntity =
                                _reelEngine.GetStopedEntity(i,
                                    j + ancorEntityOffset - 2);
                            stopedEntity?.Set(_drawIdx,
                                LongIconLineUtils.GetLongIconIndex(upperIconIndex == WildIndex
                                    ? OrdinaryIconIndex
                                    : upperIconIndex));
                        }

                        continue;
                    }

                    // Otherwise the long icon keeps its anchor here, and the cell below is cleared
                    // with -1 so the icon covers it.
                    var bottomStopedEntity = _reelEngine.GetStopedEntity(i, j + 1);
                    bottomStopedEntity.Set(_drawIdx, -1);

                    // Only when the icon below is also a long icon does row j + 2 become its
                    // anchor, with a wild replaced by the ordinary icon.
                    if (!longsIconsIndexes.Contains(lowestIconIndex))
                    {
                        continue;
                    }

                    var anchorStoppedEntity = _reelEngine.GetStopedEntity(i, j + 2);
                    anchorStoppedEntity?.Set(_drawIdx,
                        LongIconLineUtils.GetLongIconIndex(lowestIconIndex == WildIndex
                            ? OrdinaryIconIndex
                            : lowestIconIndex));
                }
            }
        }

        /// <summary>
        /// Called both when sticky free spins are triggered and when they are restored at init, so
        /// the guard keeps the systems from being registered twice.
        /// </summary>
        private void RegisterStickyWilds()
        {
            if (_isRegistered)
            {
                return;
            }

            _isRegistered = true;
            _antiAccelerationSystem.Register();
            _antiBreakingSystem.Register();
        }

        /// <summary>
        /// The wild index and its ordinary counterpart come from the same constant pair, the wild
        /// second and the ordinary icon first.
        /// </summary>
        protected override int WildIndex => BeerFestConstants.STICKY_WILD_ICONS.Item2;

        protected override int OrdinaryIconIndex => BeerFestConstants.STICKY_WILD_ICONS.Item1;

        protected override BeerFestFreeSpinsType FreeSpinsType => BeerFestFreeSpinsType.Sticky;

        /// <summary>
        /// Systems are unregistered before the sticky entities are removed and the positions
        /// cleared, leaving a clean state for the next free-spins session.
        /// </summary>
        private void RemoveStickyWilds()
        {
            if (!_isRegistered)
            {
                return;
            }

            var engine = _antiAccelerationSystem.Engine;
            _antiAccelerationSystem.Unregister();
            _antiBreakingSystem.Unregister();
            engine.RemoveAllStickyIconEntities();
            _stickyPositions.Clear();
            _isRegistered = false;
        }

        public override void Unsubscribe()
        {
            // The null check allows Unsubscribe to be called even when no state machine was ever
            // assigned.
            if (GameStateMachine != null)
            {
                GameStateMachine.EndOfFreeSpins.Exited -= RemoveStickyWilds;
                GameStateMachine.InitGame.ParamedEntering -= RestoreStickyWilds;
                GameStateMachine.ScatterToFreeSpin.Triggered -= FreeSpinToMakeRequestOnTriggered;
            }
        }

        private void FreeSpinToMakeRequestOnTriggered(Evtero.Events.Event @event)
        {
            // The mode is read from the Stop state's current response, so only a sticky free-spins
            // trigger registers the systems.
            if (BeerFestUtils.GetFreeSpinsType(GameStateMachine.Stop.CurrentResponse) != FreeSpinsType)
            {
                return;
            }
            
            RegisterStickyWilds();
        }
    }
}
