using System;

namespace Evtero
{
	/// <summary>
	/// A frame pulse driven by hand: each Pulsate raises FramePulsate with the frame time times
	/// TimeScale, at most once per frame id.
	/// </summary>
	public class ManualFramePulse : IManualFramePulse
	{
		private uint _lastFrameUid;
		private bool _pulsed;

		public event Action<float> FramePulsate;

		public float TimeScale { get; set; } = 1f;

		public void Pulsate(uint frameUid, float frameTime)
		{
			if (_pulsed && frameUid == _lastFrameUid)
				return;
			_pulsed = true;
			_lastFrameUid = frameUid;
			FramePulsate?.Invoke(frameTime * TimeScale);
		}
	}
}
