/*
 * Plays the scatter win animation for the current spin response. It finds every configured scatter
 * icon on the view reels and builds one action: a short delay, then a parallel group holding an
 * "anim" animation for each scatter plus a fixed delay. That action runs on the frame pulse. It
 * returns a completed task when there is no response, the reels are empty, the token is already
 * cancelled or no scatter landed.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Actions.Icons;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Dev;
using Evtero.Ext;
using Slots.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins
{
    public class Slot455ScatterAnimationController
    {
        /// <summary>
        /// Delay before the icon animations start, in `DelayAction` units.
        /// </summary>
        private const int WinIconsDelay = 200;
        /// <summary>
        /// Delay placed in the parallel group alongside the icon animations.
        /// </summary>
        private const int WinAnimation = 3000;
        private readonly IFramePulse _framePulse;
        private readonly IIconAnimationProvider _provider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slot455IconsConfig _iconsConfig;

        public Slot455ScatterAnimationController(IFramePulse framePulse, 
            IIconAnimationProvider provider,
            IResponseProvider<SpinResponse> responseProvider,
            Slot455IconsConfig iconsConfig)
        {
            _framePulse = framePulse;
            _provider = provider;
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
        }
        public Task PlayScatterAnimationAsync(CancellationToken token)
        {
            if (_responseProvider.Current == null || _responseProvider.Current.ViewReels.IsNullOrEmpty() || token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            try
            {
                var unionAnim = new List<AbstractIntervalAction>();

                // Positions of every icon listed in `ScatterIcons` on the current view reels.
                var winScatterIndexes = _responseProvider.Current.ViewReels.Find(_iconsConfig.ScatterIcons);

                if (winScatterIndexes.IsNullOrEmpty())
                {
                    return Task.CompletedTask;
                }
                
                // One animation per scatter position, always the one named "anim".
                unionAnim.AddRange(winScatterIndexes.Select(icon => _provider.GetAnimationOnIcon(icon.Reel, icon.Line, "anim")));

                unionAnim.Add(new DelayAction(WinAnimation));

                var action = new SeriesAction(new DelayAction(WinIconsDelay),
                    new ParallelInterval(unionAnim));

                // The try only covers building and starting the action. A failure or cancellation
                // of the returned task reaches the awaiting caller rather than the catches below.
                return _framePulse.StartActionAsync(action, token).WithCancellation(token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other exception raised while building the action is logged by its message,
                // and a completed task is returned, so the caller carries on.
                Log.Error(e.Message);
            }

            return Task.CompletedTask;
        }
    }
}
