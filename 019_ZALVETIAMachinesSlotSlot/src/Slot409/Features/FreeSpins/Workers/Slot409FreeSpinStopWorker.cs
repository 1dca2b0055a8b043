/*
 * Stops the free-spin reels. It first plays the precog show action, then stops every reel engine
 * in parallel, all as one series run on the frame pulse with the caller's token. Each engine's
 * stop sequence comes from its own builder, fed with that engine's part of the response.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.Precog;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins.Workers
{
    public class Slot409FreeSpinStopWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly Slot409PrecogController _precogController;

        public Slot409FreeSpinStopWorker(
            IFramePulse framePulse,
            IReelSoundModel soundModel,
            IMultiReelEngine multiReelEngine,
            IMultiEngineResponseHolder responseHolder,
            Slot409PrecogController precogController)
        {
            _framePulse = framePulse;
            _soundModel = soundModel;
            _multiReelEngine = multiReelEngine;
            _responseHolder = responseHolder;
            _precogController = precogController;
        }

        /// <summary>
        /// Per engine: a reel stop sound, then for each reel a stop on the response symbols held
        /// for this engine and reel, a wait for that reel, and a stop of all anticipations. A wait
        /// for the whole slot comes last.
        /// </summary>
        private AbstractIntervalAction GetEngineStopAction(int engineIndex)
        {
            var builder =
                new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel)
                    .AddReelStopSound()
                    .AddReelStopAction((rb, reelIndex) =>
                    {
                        // The lambda captures engineIndex, so each engine reads only its own row
                        // of SubViewReels.
                        rb.AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex])
                            .AddWaitReelStop()
                            .AddStopAllAnticipations();
                    })
                    .AddWaitSlotStop();

            return builder.Build();
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            var actions = new List<AbstractIntervalAction>();
            
            var parallelAction = _multiReelEngine.ReelEngines.CreateAllEnginesParallelAction(GetEngineStopAction);

            // The series runs the precog action to completion before any engine begins stopping.
            actions.Add(_precogController.GetShowAction());
            actions.Add(parallelAction);

            return _framePulse.StartActionSafeAsync(new SeriesAction(actions), token);
        }
    }
}
