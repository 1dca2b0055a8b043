namespace Evtero.Components
{
	/// <summary>
	/// What happens to a component when it is removed.
	/// </summary>
	public enum ComponentRemoveMode
	{
		Remove,

		Deinitialize,

		Dispose
	}
}
