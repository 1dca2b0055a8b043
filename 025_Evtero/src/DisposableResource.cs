namespace Evtero
{
	/// <summary>
	/// Base of the engine's loaded resources (textures, fonts, sounds, particle layers). They are
	/// shared by reference count (AddReference and Release of DisposableExtension) and disposed
	/// when the last holder releases them. ResourceInfo tells which request loaded it.
	/// </summary>
	public abstract class DisposableResource : Disposable
	{
		public ResourceInfo ResourceInfo { get; set; }

		protected override void Dispose(bool disposing)
		{
		}
	}
}
