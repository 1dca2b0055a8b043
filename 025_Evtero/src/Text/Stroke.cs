namespace Evtero.Text
{
	/// <summary> The outline a stroke markup token asks for. </summary>
	public enum Stroke
	{
		None = 0,
		Horizontal = 1,
		Vertical = 2,
		Ubiquitous = 3,
	}
}
