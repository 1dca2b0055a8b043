/*
 * Builds the regular-spin stop animation for Slot414 on the first active reel engine. It refuses
 * to build once the stage is cancelled or no view reels have arrived. It starts with the precog
 * show action and the stop sound. Each reel then starts any anticipation, waits out its duration
 * when that reel is anticipated, stops on the response symbols and pauses. A reel waits for its
 * own full stop only when the next reel is the anticipated one. The stop sound fades at the end
 * except during autospins.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Precog;
using Evtero.Actions.Interval;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ActionProviders
{
    public class Slot414RegularStopActionProvider : ISlotActionProvider
    {
        /// <summary>
        /// Only reel 3 can make the reel before it wait for a full stop. Offset is the step from a
        /// reel to the next one.
        /// </summary>
        private const int AnticipatedReel = 3;
        private const int AnticipationDelay = 500;
        private const int Offset = 1;
        private const int DelayStop = 350;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IMultiReelEngine _reelEngine;
        private readonly ISlotStateProvider _slotStateProvider;
        private readonly IReelSoundModel _soundModel;
        private readonly IAnticipationProvider _anticipationProvider;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly IStageHolder _stageHolder;
        private readonly Slot414PrecogController _precogController;

        public Slot414RegularStopActionProvider(IResponseProvider<SpinResponse> responseProvider,
            IMultiReelEngine reelEngine,
            IReelSoundModel soundModel,
            ISlotStateProvider slotStateProvider, 
            IAnticipationProvider anticipationProvider,
            IAnticipationConfig anticipationConfig,
            IStageHolder stageHolder,
            Slot414PrecogController precogController)
        {
            _responseProvider = responseProvider;
            _reelEngine = reelEngine;
            _soundModel = soundModel;
            _slotStateProvider = slotStateProvider;
            _anticipationProvider = anticipationProvider;
            _anticipationConfig = anticipationConfig;
            _stageHolder = stageHolder;
            _precogController = precogController;
        }


        public AbstractIntervalAction GetAction()
        {
            return CreateSlotStopAction();
        }
        
        private AbstractIntervalAction CreateSlotStopAction()
        {
            // Throwing OperationCanceledException here means the caller gets an exception instead
            // of an action when the stage is cancelled or the response has no ViewReels.
            if (_stageHolder.CurrentStage.StageCancellationToken.IsCancellationRequested || _responseProvider.Current?.ViewReels == null)
            {
                throw new OperationCanceledException();
            }

            // The first active engine is looked up again for WaitForReelStop below, so both must
            // find the same engine.
            SlotStopActionBuilder stopActionBuilder = new SlotStopActionBuilder(_reelEngine.ReelEngines.FirstOrDefault(x => x.Active), _soundModel)
                .AddCustom(_precogController.GetShowAction())
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) => rb
                        .AddStartAnticipationWithDelay(_anticipationProvider, AnticipationDelay, _stageHolder.CurrentStage.StageCancellationToken)
                        .AddDelayIf(_anticipationConfig.Duration, 
                            () => _anticipationProvider.HasAnticipation(reelIndex))
                        .AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                        .AddDelay(DelayStop)
                        .AddCustomIf(new WaitForReelStop(_reelEngine.ReelEngines.FirstOrDefault(x => x.Active), reelIndex), 
                            () => NextReelHasAnticipation(reelIndex))
                        .AddStopAllAnticipations())
                .AddWaitSlotStop();

            // Autospins skip the fade, so the stop sound is left as it is between automatic spins.
            if (!_slotStateProvider.IsAutospins)
            {
                stopActionBuilder.AddFadeSlotStopSound();
            }

            return stopActionBuilder.Build();
        }

        /// <summary>
        /// For example, reel 2 gives next reel 3, which equals AnticipatedReel, so it waits only if
        /// the provider has anticipation on reel 3. Reel 3 gives 4, which is always false.
        /// </summary>
        private bool NextReelHasAnticipation(int reelIndex)
        {
            int nextReel = reelIndex + Offset;
            return nextReel == AnticipatedReel && _anticipationProvider.HasAnticipation(nextReel);
        }
    }
}
