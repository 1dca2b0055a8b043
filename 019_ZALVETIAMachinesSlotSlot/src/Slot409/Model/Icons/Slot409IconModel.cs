namespace ZALVETIA.Machines.Slot.Slot.Slot409.Model.Icons
{
	/// <summary>
	/// An icon of a win line: its reel, its row on the reel engine that shows it and its id. Compared by value, so
	/// that an icon on several lines is animated once.
	/// </summary>
	public record Slot409IconModel(int Reel, int Line, int Id);
}
