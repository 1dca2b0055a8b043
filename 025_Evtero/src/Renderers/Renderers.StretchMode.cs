namespace Evtero.Renderers
{
	/// <summary>
	/// The later names alias earlier values: Frame equals None, Size equals Fill, and
	/// ProportionalSize equals Fit. A switch cannot list both names of a pair.
	/// </summary>
	public enum StretchMode
	{
		None,	// Drawables aren't scale.
		Fill,	// Drawables are stretched to the size of the control.
		Fit,	// Drawables are resized to fit the control.
		Pan,	// Drawables are not resized.
		Frame = 0,  // Drawables are stretched to the size of the control.
		Size = 1,	// Work as None.
		ProportionalSize = 2, 	// Drawables size are resized to fit the control.
		// The names the renderers use for the same modes.
		Zoom = Fit,
		BestFit = Fit,
		Uniform = Outside,
		UniformToFill = Outside,
		BestFill = Outside,
		// The video player's names: the frame resized to fit inside its bounds, keeping its aspect.
		Resize = Fit,
		Bound = Fit,
		// The full-screen videos' name: the frame stretched to the control's size.
		Stretch = Fill,
		// The lower-case name the scroll bar nodes use.
		none = None,
		Outside = 4,	// Drawables are resized to cover the control.
	}
}
