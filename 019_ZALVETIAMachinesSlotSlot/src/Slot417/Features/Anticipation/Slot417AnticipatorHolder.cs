/*
 * Tracks at most one reel anticipation controller and limits anticipation to a single reel id, 3
 * by default. StartAnticipatorAsync stops the current controller, builds a new one through
 * ReelAnticipationBuilder with the current stage's cancellation token, awaits its creation and
 * starts it only if it is still the current one. StopAnticipator ends the current controller and
 * clears it. The two Get*Action methods wrap start and stop as interval actions for action
 * sequences.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Anticipation.Ui;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Anticipation
{
    public class Slot417AnticipatorHolder
    {
        private readonly IAnticipationProvider _anticipationProvider;
        private readonly IStageHolder _stageHolder;
        /// <summary>
        /// This is the only reel index for which HasAnticipation can return true.
        /// </summary>
        private readonly int _exactReelId;
        /// <summary>
        /// The current controller, replaced by StartAnticipatorAsync and nulled by StopAnticipator;
        /// after an await it also serves to check whether that call is still the latest.
        /// </summary>
        private ReelAnticipatorController _anticipator;

        public Slot417AnticipatorHolder(IAnticipationProvider anticipationProvider, IStageHolder stageHolder, int exactReelId = 3)
        {
            _anticipationProvider = anticipationProvider;
            _stageHolder = stageHolder;
            _exactReelId = exactReelId;
        }

        /// <summary>
        /// Both conditions must hold. With the default id, reel 2 returns false even when the
        /// provider reports anticipation there.
        /// </summary>
        public bool HasAnticipation(int reelIndex)
        {
            return reelIndex == _exactReelId && _anticipationProvider.HasAnticipation(reelIndex);
        }

        public AbstractIntervalAction GetStartAnticipatorAsyncAction(int reelIndex)
        {
            // The stage token is read when this action is created, not when it runs.
            return new LazyTaskAction(token => StartAnticipatorAsync(reelIndex, token), _stageHolder.CurrentStage.StageCancellationToken);
        } 
        
        public AbstractIntervalAction GetStopAnticipatorAction()
        {
            return new FuncIntervalAction(StopAnticipator, true);
        }
        
        public async Task StartAnticipatorAsync(int reelIndex, CancellationToken token)
        {
            StopAnticipator();
            InitAnticipator(reelIndex);
            // A local copy is kept because another Start or Stop during the await can replace the
            // field.
            var anticipator = _anticipator;
            await anticipator.TryCreateAnticipatorAsync().WithCancellation(token);
            // If the field changed during creation, a newer call owns it, so the stale controller
            // is never started. For example, a StopAnticipator during the await sets the field to
            // null and this check returns.
            if (anticipator != _anticipator)
            {
                return;
            }
            anticipator.TryStartAnticipation();
        }

        public void StopAnticipator()
        {
            // Does nothing when no controller exists, so calling Stop repeatedly or before any
            // Start has no effect.
            _anticipator?.TryEndAnticipation();
            _anticipator = null;
        }

        private void InitAnticipator(int reelIndex)
        {
            var anticipatorBuilder = new ReelAnticipationBuilder(reelIndex, BuildType.Regular);
            anticipatorBuilder.Initialize(_anticipationProvider, _stageHolder.CurrentStage.StageCancellationToken);
            _anticipator = anticipatorBuilder.GetBuiltController();
        }
    }
}
