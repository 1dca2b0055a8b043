/*
 * Startup worker that plays the base-game intro animation, but only when the start-game response
 * marks the first-time user experience feature. When a slot footer exists, it is put into its busy
 * spin state for the length of the intro and back to idle afterwards. All steps run as one
 * sequence on the frame pulse, so the footer returns to idle only after the intro action
 * completes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.IntroAnimation
{
	public class Slot417FirstTimeUserExperienceFeatureWorker : IWorker
	{
		private readonly IResponseProvider<Slot417MaasStartGameModel> _startGameModelProvider;
		private readonly Slot417IntroAnimationController _introAnimationController;
		private readonly IFramePulse _framePulse;
		private readonly ISpinStopFooter _footer;

		public Slot417FirstTimeUserExperienceFeatureWorker(
			Slot417IntroAnimationController introAnimationController,
			IFramePulse framePulse,
			ISpinStopFooter footer,
			IResponseProvider<Slot417MaasStartGameModel> startGameModelProvider)
		{
			_introAnimationController = introAnimationController;
			_framePulse = framePulse;
			_footer = footer;
			_startGameModelProvider = startGameModelProvider;
		}

		public Task DoWorkAsync(CancellationToken token)
		{

			// Without the flag, the worker finishes at once and touches neither the footer nor the
			// intro node.
			if (!_startGameModelProvider.Current.IsFirstTimeUserExperienceFeature)
			{
				return Task.CompletedTask;
			}

			var actions = new List<AbstractIntervalAction>();
			// The footer is checked while the sequence is being built. Both the busy and the idle
			// steps are added only when SlotFooter is present, so the footer is never left in the
			// busy state by this worker.
			if (_footer.SlotFooter != null)
			{
				actions.Add(new FuncIntervalAction(() => _footer.ToBusySpin(), true));
			}

			actions.Add(_introAnimationController.PlayBaseGameIntro());

			if (_footer.SlotFooter != null)
			{
				actions.Add(new FuncIntervalAction(() => _footer.ToIdleSpin(), true));
			}

			return _framePulse.StartActionSafeAsync(new SequenceInterval(actions), token).WithCancellation(token);
		}
	}
}
