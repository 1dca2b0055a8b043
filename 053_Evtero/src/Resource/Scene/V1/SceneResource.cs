/*
 * Keeps a scene's descriptions in two string-keyed dictionaries, placed objects and other objects.
 * The indexer looks a key up in the placed ones first.
 */
namespace Evtero.Resource.Scene.V1
{
	public class SceneResource
	{
		public const string RootName = "root";

		#region Fields
		/// <summary>
		/// The dictionary references are readonly, but their contents can still change. The second
		/// constructor keeps the passed dictionaries themselves, so changes made through either
		/// side show in both.
		/// </summary>
		public readonly System.Collections.Generic.Dictionary<string, SceneObjectResource> Objects;
		public readonly System.Collections.Generic.Dictionary<string, PlaceHolderResource> SceneObjects;
		#endregion

		public SceneResource()
		{
			Objects = new System.Collections.Generic.Dictionary<string, SceneObjectResource>();
			SceneObjects = new System.Collections.Generic.Dictionary<string, PlaceHolderResource>();
		}
		public SceneResource(System.Collections.Generic.Dictionary<string, SceneObjectResource> objs,
		                     System.Collections.Generic.Dictionary<string, PlaceHolderResource> sceneObjs)
		{
			Objects = objs;
			SceneObjects = sceneObjs;
		}

		public string AssetName { get; set; }
		public SceneObjectResource this[string key]
		{
			get
			{
				// A null key, or one found in neither dictionary, yields null instead of throwing;
				// a key present in both yields the placed object.
				SceneObjectResource val = null;
				if (key != null)
				{
					if (SceneObjects.ContainsKey(key))
						val = SceneObjects[key];
					else if (Objects.ContainsKey(key))
						val = Objects[key];
				}
				return val;
			}
		}
	}
}
