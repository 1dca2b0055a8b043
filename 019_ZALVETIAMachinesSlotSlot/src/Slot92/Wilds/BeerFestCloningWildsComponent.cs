/*
 * Cloning free-spins feature that first runs the shared wild transformation on the cloning wild
 * icons. Every other visible cell whose icon index is above 15 and is not the random-wild icon is
 * then redrawn with icon 2 and animated for the length of icon 2's empty-key action. Sound,
 * transformation and the second animation run one after another, with a cancellation check between
 * the stages.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Compatibility;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot92.Wilds
{
    internal class BeerFestCloningWildsComponent : BeerFestBaseWildsComponent
    {
        private int _wildsTransformationDuration;
        /// <summary>
        /// Drawable index written to the cloned cells, and also the icon whose empty-key action
        /// length sets _wildsTransformationDuration.
        /// </summary>
        private const int TRANSFORMATION_TO_WILD_INDEX = 2;

        public override void Initialize()
        {
            base.Initialize();
            _wildsTransformationDuration = (int) _gameEnvironment.IconModel.Icon(TRANSFORMATION_TO_WILD_INDEX).GetActions()[string.Empty].DurationInMilliseconds;
            // Uses the first child of the "ingrid" sound node, and the as-cast yields null if that
            // child is not a SoundPlayerSceneObject.
            _additionalSound = (_sounds.BfSearch<SceneObject>("ingrid").Children[0] as SoundPlayerSceneObject);
        }

        protected override async Task FeatureAnimation(List<Evtero.Entities.Entity> entities, SpinResponse response)
        {
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            _additionalSound.Play();
            await TransformationIcon(entities);
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            // Targets are read from the same response that the wilds were found in.
            var entitiesToWild = FindEntitiesToWilds(response);
            foreach (var entity in entitiesToWild)
            {
                // The raw index is written here, unlike the long-icon index used for the wilds
                // themselves.
                entity.Set(_drawIdx, TRANSFORMATION_TO_WILD_INDEX);
                _reelEngine.StartAnimation(entity, string.Empty);
            }
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            // One wait covers every animation started in the loop above.
            await GameTimer.Wait(_wildsTransformationDuration);

            foreach (var entity in entitiesToWild)
            {
                _reelEngine.StopAnimation(entity, string.Empty);
            }
        }

        /// <summary>
        /// Scans every visible cell without mapping to long-icon lines or dropping duplicates, and
        /// cells with no stopped entity are skipped.
        /// </summary>
        private List<Evtero.Entities.Entity> FindEntitiesToWilds(SpinResponse response)
        {
            var viewReels = response.ViewReels;
            var entitiesToWild = new List<Evtero.Entities.Entity>();

            for (var i = 0; i < viewReels.Count; i++)
            {
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    var icon = viewReels[i][j];
                    if (icon > 15 && icon != BeerFestConstants.RANDOM_WILD_ICONS.Item2)
                    {
                        var entity = _reelEngine.GetStopedEntity(i, j);
                        if (entity != null)
                        {
                            entitiesToWild.Add(entity);
                        }
                    }
                }
            }
            return entitiesToWild;
        }

        protected override int WildIndex => BeerFestConstants.CLONING_WILD_ICONS.Item2;
        protected override int OrdinaryIconIndex => BeerFestConstants.CLONING_WILD_ICONS.Item1;
        protected override BeerFestFreeSpinsType FreeSpinsType => BeerFestFreeSpinsType.Cloning;
    }
}
