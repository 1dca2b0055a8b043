using System;

namespace Evtero.Scene.V3.Layout
{
	/// <summary>
	/// The sides of a layout element that its scene marks as following the screen (none by default).
	/// </summary>
	[Flags]
	public enum LayoutElementFlags
	{
		None = 0,
		Width = 1,
		Height = 2
	}
}
