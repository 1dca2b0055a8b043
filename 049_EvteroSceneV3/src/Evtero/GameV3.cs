using Evtero.Content;
using Evtero.Scene.V3;

namespace Evtero
{
	/// <summary>
	/// Registers the scene package readers before any scene package is loaded.
	/// </summary>
	public class GameV3 : DefaultGame
	{
		public GameV3(Platform.IPlatform platform, int seed) : base(platform, seed)
		{
			// These go into the shared default manager, so every game built on this class adds
			// them again.
			PackageTypeReaderManager.DefaultManager.AddReader(new PackageSceneV3Reader());
			PackageTypeReaderManager.DefaultManager.AddReader(new PackageSceneV3ContainerReader());
			// A scene's resource itself, which the communicator's injections build.
			PackageTypeReaderManager.DefaultManager.AddReader(new PackageTypeReader<Evtero.Resource.Scene.V3.SceneV3Resource>());
			// 3D scenes come as POD files, read by the stream readers.
			ContentTypeReaderManager.DefaultManager.AddReader(new Container3DReader());
		}
		public GameV3(Platform.IPlatform platform) : this(platform, System.Environment.TickCount) { }
	}
}
