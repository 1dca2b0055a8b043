namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot
{
	/// <summary>
	/// Animation states used by this slot's symbols.
	/// </summary>
	public enum AnimationState
	{
		flip,
		Wild
	}
}
