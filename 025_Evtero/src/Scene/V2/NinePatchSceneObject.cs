/*
 * A sprite object drawn by a NinePatchRenderer. On initialize, whether sync or async, it loads its
 * sprite sheet by SpriteName through the content manager. With no name set, the renderer keeps any
 * sheet it already has.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Scene.V2
{
	/// <summary>
	/// A sprite drawn as a nine-patch from the named sprite sheet, loaded on initialize; the V2
	/// counterpart of NinePatchNode.
	/// </summary>
	public class NinePatchSceneObject : SpriteRendererSceneObject
	{
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public readonly IContentManager ContentManager;
		public string SpriteName;

		public override PropertyMap GetPropertyMap() => PropertyMap;

		protected static new PropertyMap RegisterProperties(PropertyMap map)
		{
			// SpriteName is read only on initialize, so changing it later loads nothing until the
			// object initializes again.
			map.Register<NinePatchSceneObject, string>("SpriteName", (o, v) => o.SpriteName = v, o => o.SpriteName);
			return SpriteRendererSceneObject.RegisterProperties(map);
		}

		public NinePatchSceneObject(Game game, IContentManager manager) : base(game, new NinePatchRenderer())
		{
			ContentManager = manager;
		}

		public NinePatchRenderer NinePatchRenderer => (NinePatchRenderer)SpriteRenderer;

		protected override void OnInitialize()
		{
			base.OnInitialize();
			if (!string.IsNullOrEmpty(SpriteName))
				SpriteRenderer.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
		}

		protected override async Task OnInitializeAsync()
		{
			// Unlike OnInitialize, the sheet is loaded before the base's asynchronous
			// initialization runs, so the base already sees the sheet set.
			if (!string.IsNullOrEmpty(SpriteName))
				SpriteRenderer.SpriteFrameSheet = await ContentManager.LoadAsync<SpriteFrameSheet>(SpriteName);
			await base.OnInitializeAsync();
		}
	}
}
