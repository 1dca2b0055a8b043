/*
 * Shared base for the wild-icon features. After the reels stop, Run reads the current spin
 * response and checks whether the feature applies to its free-spins type. It then collects the
 * stopped reel entities that show the subclass's wild icon and awaits the subclass's
 * FeatureAnimation while holding the caller's awaiter. Load must run before Initialize, because
 * Initialize reads the reel engine, the drawable component index, the wild animation length and
 * the ordinary icon sound from the objects Load stored. When free spins end, wilds still drawn on
 * the reels are switched back to the subclass's ordinary icon, and subclasses supply the two icon
 * indices, the free-spins type and the animation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.LongIcons;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Compatibility;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot92.Wilds
{
    internal abstract class BeerFestBaseWildsComponent : SlotComponent, IRunnerComponent
    {
        /// <summary>
        /// Passed as the icon length to GetCorrectLongIconLine when a wild cell is mapped to the
        /// line of its long icon.
        /// </summary>
        protected const int ICON_LENGHT = 2;

        protected SceneObject _slotScene;
        protected SceneObject _sounds;
        /// <summary>
        /// Length in milliseconds of the wild icon's empty-key action, used as the single wait
        /// between starting and stopping the wild animations.
        /// </summary>
        protected int _duration;
        protected abstract int WildIndex { get; }
        protected abstract int OrdinaryIconIndex { get; }
        protected ReelsEngine.BaseGame.GameEnvironment _gameEnvironment;
        protected ReelsEngine.BaseGame.BaseReelsGame _reelsGame;
        protected ReelsEngine.ReelEngine _reelEngine;
        protected Evtero.Entities.Index _drawIdx;
        protected ISoundPlayerWrapper _iconSound;
        protected SoundPlayerSceneObject _additionalSound;
        private IGraphicsSlotParams _slotParams;
        protected CancellationTokenSource _cancellationTokenSource;
        protected abstract BeerFestFreeSpinsType FreeSpinsType { get; }

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _gameEnvironment = context.GameEnvironment;
            _slotScene = context.Scene as SceneObject;
            _sounds = context.SoundsScene as SceneObject;
            _slotParams = context.SlotParams;
            _cancellationTokenSource = context.CancellationTokenSource;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.EndOfFreeSpins.ParamedExited += EndOfFreeSpinsOnParamedExited;
        }

        public override void Initialize()
        {
            _reelEngine = _reelsGame.ReelEngine;
            _drawIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Reads the wild icon's empty-key action length, so the icon model stored by Load must
            // already be available.
            _duration = (int) _gameEnvironment.IconModel.Icon(WildIndex).GetActions()[string.Empty].DurationInMilliseconds;
            _iconSound = _gameEnvironment.IconModel.GetIconSound(OrdinaryIconIndex);
        }

        protected virtual void EndOfFreeSpinsOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            for (var i = 0; i < _slotParams.SlotColumns; i++)
            {
                // When a previous response exists the scan also covers row -1, one row above the
                // first visible row, and only entities currently drawn as the wild's long icon are
                // switched to the ordinary long icon.
                for (var j = previous == null ? 0 : -1; j < _slotParams.SlotRows; j++)
                {
                    var entity = _reelEngine.GetStopedEntity(i, j);
                    if (entity == null || entity.Get<int>(_drawIdx) != WildIndex.GetLongIconIndex()) continue;

                    entity.Set(_drawIdx, OrdinaryIconIndex.GetLongIconIndex());
                }
            }
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // Once cancellation is requested nothing starts, so the awaiter is never referenced.
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            var response = GameStateMachine.Stop.CurrentResponse;
            var currentFreeSpinsType = BeerFestUtils.GetFreeSpinsType(response);

            if (IsRun(currentFreeSpinsType))
            {
                var entities = FindEntities(response.ViewReels);
                if (entities.Count > 0)
                {
                    // AddRef before the first await and Release after it keep whoever waits on the
                    // awaiter held until the animation and a 10 ms pause finish, since this async
                    // void method returns to its caller at the first await. If no wild is found,
                    // the awaiter is never referenced and the flow carries on at once.
                    awaiter.AddRef();
                    await FeatureAnimation(entities, response);
                    await GameTimer.Wait(10);
                    awaiter.Release();
                }
            }
        }

        protected virtual bool IsRun(BeerFestFreeSpinsType currentFreeSpinsType)
        {
            return currentFreeSpinsType == FreeSpinsType;
        }

        protected abstract Task FeatureAnimation(List<Evtero.Entities.Entity> entities, SpinResponse response);

        private List<Evtero.Entities.Entity> FindEntities(IReadOnlyList<List<int>> viewReels)
        {
            var entities = new List<Evtero.Entities.Entity>();

            for (var i = 0; i < viewReels.Count; i++)
            {
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    CheckIconForWild(viewReels, i, j, entities);
                }
            }

            return entities;
        }

        /// <summary>
        /// A long wild covers several cells, so the scanned row is converted to the icon's line
        /// before the entity lookup. Entities already collected and null entities are not added.
        /// </summary>
        protected virtual void CheckIconForWild(IReadOnlyList<List<int>> viewReels, int i, int j, List<Evtero.Entities.Entity> entities)
        {
            if (viewReels[i][j] == WildIndex)
            {
                var line = LongIconLineUtils.GetCorrectLongIconLine(WildIndex, j, ICON_LENGHT, viewReels[i]);
                var entity = _reelEngine.GetStopedEntity(i, line);

                if (!entities.Contains(entity) && entity != null)
                {
                    entities.Add(entity);
                }
            }
        }

        /// <summary>
        /// Switches every entity to the wild's long icon and starts its default animation, then
        /// waits _duration once for the whole batch before stopping all of them. An empty list only
        /// waits.
        /// </summary>
        protected async Task TransformationIcon(List<Evtero.Entities.Entity> entities)
        {
            foreach (var entity in entities)
            {
                entity.Set(_drawIdx, WildIndex.GetLongIconIndex());
                _reelEngine.StartAnimation(entity, string.Empty);
            }

            await GameTimer.Wait(_duration);

            foreach (var entity in entities)
            {
                _reelEngine.StopAnimation(entity, string.Empty);
            }
        }

        public override void Unsubscribe()
        {
            // Skips the removal when there is no state machine, so the call does not throw in that
            // case.
            if (GameStateMachine != null)
            {
                GameStateMachine.EndOfFreeSpins.ParamedExited -= EndOfFreeSpinsOnParamedExited;
            }
        }
    }
}
