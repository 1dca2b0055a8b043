/*
 * Ordinary free-spins feature that turns wild icons into wilds only when they sit on a winning
 * line. Instead of playing the transformation itself, FeatureAnimation builds a timed sequence and
 * stores it in Animation. The sequence sets the wild long icon and starts the animations, waits
 * the wild action length, then stops them and clears IsWin. Because FeatureAnimation finishes
 * without awaiting anything, Run releases its awaiter after only its 10 ms pause.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Compatibility;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.LongIcons;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot92.Wilds
{
    internal class BeerFestOrdinaryWildsComponent : BeerFestBaseWildsComponent
    {
        /// <summary>
        /// Replaced on each uncancelled run in which wilds are found, and left unchanged otherwise.
        /// </summary>
        public AbstractIntervalAction Animation { get; private set; }
        /// <summary>
        /// Stays true from the moment the sequence is built until its last step runs.
        /// </summary>
        public bool IsWin { get; private set; }
        /// <summary>
        /// Own copy of the slot parameters, because the base class keeps its copy private, and it
        /// supplies the column count used in CheckIconForWild.
        /// </summary>
        private IGraphicsSlotParams _slotParams;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotParams = context.SlotParams;
        }

        public override void Initialize()
        {
            base.Initialize();
            _additionalSound = (_sounds.BfSearch<SceneObject>("helga").Children[0] as SoundPlayerSceneObject);
        }

        protected override async Task FeatureAnimation(List<Evtero.Entities.Entity> entities, SpinResponse response)
        {
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            // Run only calls this with a non-empty list, so the value is true here.
            IsWin = entities.Count > 0;

            var commands = new List<AbstractIntervalAction>();
            commands.Add(new FuncIntervalAction(() =>
            {
                foreach (var entity in entities)
                {
                    entity.Set(_drawIdx, WildIndex.GetLongIconIndex());
                    _reelEngine.StartAnimation(entity, string.Empty);
                }
            }));
            // Pause between the start step and the stop step, equal to the wild icon's action
            // length.
            commands.Add(new EmptyIntervalAction(0) { DurationInMilliseconds = _duration });

            commands.Add(new FuncIntervalAction(() =>
            {
                foreach (var entity in entities)
                {
                    _reelEngine.StopAnimation(entity, string.Empty);
                }

                IsWin = false;
            }));

            Animation = new SequenceInterval(commands);
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;

            // Nothing is awaited, so the caller resumes at once, and this method does not start
            // the sequence.
            await Task.CompletedTask;
        }

        protected override void CheckIconForWild(IReadOnlyList<List<int>> viewReels, int i, int j, List<Evtero.Entities.Entity> entities)
        {
            if (viewReels[i][j] == WildIndex)
            {
                var line = LongIconLineUtils.GetCorrectLongIconLine(WildIndex, j, ICON_LENGHT, viewReels[i]);
                var entity = _reelEngine.GetStopedEntity(i, line);

                if (!entities.Contains(entity) && entity != null)
                {
                    var isWin = false;
                    var winLines = GameStateMachine.Stop.CurrentResponse.WinLines;

                    //Если все линии сгорели, то дикие не проявляются и отлбеска не будет
                    if (winLines == null) return;

                    // Win-line positions are numbered row by row, so with 5 columns, column 2 of
                    // row 1 is 5 * 1 + 2 = 7. The scanned row j is used rather than the long
                    // icon's line, so either cell of a long wild can qualify it.
                    var positionInWinLine = _slotParams.SlotColumns * j + i;
                    // Any win line that contains the position makes it a win, and the loop does
                    // not stop at the first match.
                    foreach (var line1 in winLines)
                    {
                        if (line1.IconsIndexes.Any(iconPosition => iconPosition == positionInWinLine))
                        {
                            isWin = true;
                        }
                    }

                    if (isWin)
                    {
                        entities.Add(entity);
                    }
                }
            }
        }

        protected override int WildIndex => BeerFestConstants.ORDINARY_WILD_ICONS.Item2;
        protected override int OrdinaryIconIndex => BeerFestConstants.ORDINARY_WILD_ICONS.Item1;
        protected override BeerFestFreeSpinsType FreeSpinsType => BeerFestFreeSpinsType.Ordinary;
    }
}
