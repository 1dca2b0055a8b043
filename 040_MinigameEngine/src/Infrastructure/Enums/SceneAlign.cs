namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// The ways to align the round scene to the current scene
	/// </summary>
	public enum SceneAlign
	{
		/// <summary>
		/// Do not align round scene
		/// </summary>
		None,
		/// <summary>
		/// Align round scene width to the current scene width
		/// </summary>
		Width,
		/// <summary>
		/// Align round scene height to the current scene height
		/// </summary>
		Height,
		/// <summary>
		/// Align round scene width and height to the current scene width and height
		/// </summary>
		Both,
		/// <summary>
		/// The older engine's names (MiniGame25's rounds): Full is Both, X is Width, and Slot only
		/// places the round in the slot's coordinates.
		/// </summary>
		Full = Both,
		X = Width,
		Slot
	}
}
