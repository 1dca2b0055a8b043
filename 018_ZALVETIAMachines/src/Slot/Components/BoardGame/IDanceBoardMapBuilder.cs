namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
	/// <summary>
	/// Board builder, responsible for building board hierarchy
	/// </summary>
    public interface IDanceBoardMapBuilder
    {
		/// <summary>
		/// Build hierarchy and return board root controller
		/// </summary>
		/// <returns></returns>
        IDanceBoardMapController Build();
    }
}
