using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
	/// <summary>
	/// Indicates state of Infinity Challenge.
	/// </summary>
	public enum InfinityChallengeStatus
	{
		/// <summary>
		/// Player had completed Infinity Challenge.
		/// </summary>
		[Value("COMPLETED")]
		Completed = 0,

		/// <summary>
		/// Challenge can be played.
		/// </summary>
		[Value("IN_PROGRESS")]
		InProgress = 1,

		/// <summary>
		/// Challenge can't be played because level requirements are not matched.
		/// </summary>
		[Value("LOCKED")]
		Locked = 2
	}
}
