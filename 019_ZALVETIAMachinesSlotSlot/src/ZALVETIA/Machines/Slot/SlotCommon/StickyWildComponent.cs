using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The wilds that stick: as the reels stop, each cell the spin's answer keeps (its restored icons) that shows the
    /// sticky wild is covered by a sticky wild entity, which stays over the next spins; once an answer keeps no
    /// cells, the sticky wilds go.
    /// </summary>
    public class StickyWildComponent : EnvironmentComponent
    {
        protected BaseReelsGame _reelsGame;
        protected ResponseWrapper _responseWrapper;
        protected IGraphicsSlotParams _slotParams;

        public StickyWildComponent(int stickyWildId)
        {
            StickyWildId = stickyWildId;
        }

        /// <summary>The sticky wild's icon id.</summary>
        public int StickyWildId { get; }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
            _slotParams = context.SlotParams;
        }

        public override void Initialize()
        {
            base.Initialize();
            _reelsGame.GameLogic.AddParallelAction(_reelsGame.GameLogic.MakeRequestToStoppingNextProcess,
                new LazyAction(() =>
                {
                    if (SpinResult?.restoredIconsIndexes == null || SpinResult.restoredIconsIndexes.Count == 0)
                    {
                        _reelsGame.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
                    }
                    return CreateStickyWildAction();
                }));
        }

        /// <summary>Covers the kept cells that show the sticky wild (and hold none yet) with a sticky wild.</summary>
        protected virtual AbstractIntervalAction CreateStickyWildAction()
        {
            var restored = SpinResult?.restoredIconsIndexes;
            if (restored == null)
            {
                return new EmptyIntervalAction();
            }

            return new FuncIntervalAction(() =>
            {
                var engine = _reelsGame.ReelEngine;
                foreach (var index in restored)
                {
                    var reel = index % _slotParams.SlotColumns;
                    var line = index / _slotParams.SlotColumns;
                    if (SpinResult.viewReels[line][reel] == StickyWildId && engine.GetStickyIconEntity(reel, line) == null)
                    {
                        engine.CreateStickyWildEntity(reel, line, StickyWildId, engine.IconModel);
                    }
                }
            });
        }
    }
}
