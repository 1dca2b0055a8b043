namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot
{
	/// <summary>
	/// A reel's rows by name, as 35's anticipation names the row it plays at where the reel shows no scatter: the
	/// centre is the row the common slot's anticipation plays at (1).
	/// </summary>
	public enum Positions
	{
		Center = 1
	}
}
