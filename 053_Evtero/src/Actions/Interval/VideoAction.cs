/*
 * Plays a video as an interval action that completes when the player raises Done or, with
 * preferDuration, once the computed duration has elapsed.
 */
using Evtero.Video;

namespace Evtero.Actions.Interval
{
	public class VideoAction : AbstractIntervalAction
	{
		readonly bool _preferDuration;

		readonly VideoPlayer _player;
		bool _finished = false;

		public VideoAction(VideoPlayer player, bool preferDuration)
		{
			_preferDuration = preferDuration;

			_player = player;
			_player.Done += () => _finished = true;

			if (player.VideoDescription != null)
			{
				// For example, 300 frames at 30 fps gives 10000 ms; with no description the
				// duration stays as the base class set it.
				DurationInMilliseconds = (int)(((float)player.VideoDescription.TotalFrames / (float)player.VideoDescription.FrameRate) * 1000f);
			}
		}

		public VideoAction(VideoPlayer player)
			: this(player, false)
		{
		}

		public override void Begin()
		{
			base.Begin();

			// Cleared so that a reused action does not complete at once because of an earlier
			// Done.
			_finished = false;

			_player.Start(0);
		}

		public override void End()
		{
			_player.Finish();

			base.End();
		}

		protected override bool Update(float elapsedtime, float lastupdatetime)
		{
			if (_preferDuration && ElapsedTime >= DurationInMilliseconds)
			{
				_player.Finish();
				_finished = true;
			}

			return _finished;
		}
	}
}
