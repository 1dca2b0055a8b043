namespace Evtero.Utils
{
	/// <summary>
	/// Fixed keeps the set size. Content sizes to the content.
	/// </summary>
	public enum ResizeMode
	{
		Fixed,
		Content,
		// A table line that shares out the space left by the others.
		Stretch,
		// A table line the user may resize.
		Interactive,
		// A table line sized to fit its content.
		Automatic = Content,
		// A table line whose size is its content's share of the line (the VIP box's chat rows, each
		// as tall as its text at the table's width): measured as Automatic (an invented reading).
		Percentage = Content
	}
}
