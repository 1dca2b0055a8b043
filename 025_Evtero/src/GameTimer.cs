using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evtero
{
	/// <summary>
	/// Waits measured in game time: the milliseconds a frame pulse carries, so a paused or slowed
	/// pulse holds the wait back. With no pulse the wait runs on the clock.
	/// </summary>
	public class GameTimer
	{
		public static Task Wait(int milliseconds, IFramePulse pulse = null, CancellationToken token = default)
		{
			if (pulse == null)
				return Task.Delay(Math.Max(milliseconds, 0), token);
			if (token.IsCancellationRequested)
				return Task.FromCanceled(token);
			if (milliseconds <= 0)
				return Task.CompletedTask;

			var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			var registration = default(CancellationTokenRegistration);
			float elapsed = 0;
			Action<float> onPulse = null;
			onPulse = frameTime =>
			{
				elapsed += frameTime;
				if (elapsed < milliseconds)
					return;
				pulse.FramePulsate -= onPulse;
				registration.Dispose();
				source.TrySetResult(true);
			};
			pulse.FramePulsate += onPulse;
			if (token.CanBeCanceled)
				registration = token.Register(() =>
				{
					pulse.FramePulsate -= onPulse;
					source.TrySetCanceled(token);
				});
			return source.Task;
		}
	}
}
