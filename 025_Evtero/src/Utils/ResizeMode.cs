namespace Evtero.Utils
{
	/// <summary>
	/// Fixed keeps the set size. Content sizes to the content.
	/// </summary>
	public enum ResizeMode
	{
		Fixed,
		Content
	}
}
