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
		Automatic = Content
	}
}
