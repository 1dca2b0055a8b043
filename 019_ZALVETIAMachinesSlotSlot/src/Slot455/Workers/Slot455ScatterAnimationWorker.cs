/*
 * Runs the scatter celebration as one worker step: it starts the regular win sound, awaits the
 * animation controller's scatter animation, then stops the same sound it started.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Workers
{
    /// <summary>
    /// The scatters of the last spin animated (the scatter animation controller's), their win sound (the regular
    /// sound model's) playing meanwhile.
    /// </summary>
    public class Slot455ScatterAnimationWorker : IWorker
    {
        private readonly Slot455ScatterAnimationController _animationController;
        private readonly IReelSoundModel _soundModel;
        private readonly IFramePulse _framePulse;

        public Slot455ScatterAnimationWorker(Slot455ScatterAnimationController animationController, IReelSoundModel soundModel,
            IFramePulse framePulse)
        {
            _animationController = animationController;
            _soundModel = soundModel;
            _framePulse = framePulse;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // The sound is fetched once so that the stop below targets the same sound that was
            // started.
            var sound = _soundModel.GetWinSound();
            await _framePulse.StartActionAsync(new PlaySoundAction(sound), token);
            try
            {
                await _animationController.PlayScatterAnimationAsync(token);
            }
            finally
            {
                // Stopping uses CancellationToken.None so the sound still stops when the animation
                // ends through cancellation or an exception; passing the worker's token could skip
                // the stop and leave the sound playing.
                await _framePulse.StartActionAsync(new StopSoundAction(sound), CancellationToken.None);
            }
        }
    }
}
