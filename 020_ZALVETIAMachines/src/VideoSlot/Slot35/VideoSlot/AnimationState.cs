namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot
{
	/// <summary>
	/// Animation states used by this slot's symbols.
	/// </summary>
	public enum AnimationState
	{
		flip,
		Wild,
		// The path finder's names for the off-grid point's start after a horizontal run (odd reels Up, even
		// Down): the flip scene's, as the flipping wild reads a state that is not Wild.
		Up = flip,
		Down = flip
	}
}
