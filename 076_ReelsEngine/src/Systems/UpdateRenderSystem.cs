/*
 * Rebuilds both icon render lists on each update from the entities that have a drawable index and
 * a position. It empties both lists and then adds an entry for each visible entity. The entry
 * holds the icon that the icon model returns for its drawable index and reel, plus its render
 * position. Entities with no draw animation go to the static list, and the others go to the
 * animated list, which requests the animated icon form. SetVisible sets the visibility that this
 * filter reads.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Systems
{
	public class UpdateRenderSystem : AbstractSystem
	{
		private Filter _filter;
		protected readonly Evtero.Utils.IArrayHolder<Entity> Drawable;
		protected readonly IIconModel IconModel;
		protected readonly IReelsIconsObject IconRenderObject;
		protected readonly IReelsIconsObject AnimIconRenderObject;
		protected readonly EntityComponentCollection Components;

		public UpdateRenderSystem(Engine entitiesEngine, IIconModel iconModel, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, EntityComponentCollection components)
			: base(entitiesEngine)
		{
			IconModel = iconModel;
			IconRenderObject = iconRenderObject;
			AnimIconRenderObject = animIconRenderObject;
			Components = components;

			this._filter = entitiesEngine.GetFilterByIndex(Components.DrawableIndex, Components.Position);
			this.Drawable = entitiesEngine.GetEntities(_filter);
		}

		public void SetVisible(Entity entity, bool isVisible)
		{
			entity.Set(Components.Visible, isVisible);
		}

		public override void Update(GameTime time)
		{
			var drawable = Drawable.Array;

			// Both lists are emptied each update, so an icon stays on screen only while its entity
			// is visible.
			if (AnimIconRenderObject.DrawableIcons.Count > 0)
				AnimIconRenderObject.DrawableIcons.Clear();

			if (IconRenderObject.DrawableIcons.Count > 0)
				IconRenderObject.DrawableIcons.Clear();

			for (uint i = 0; i < drawable.Length;i++)
			{
				var iconId = drawable[i].Get(Components.DrawableIndex);
				var reelId = drawable[i].Get(Components.ReelIndex);
				
				if (drawable[i].Get(Components.Visible))
				{
					var velocity = drawable[i].Get(Components.Velocity);
					
					Vector2D pos = drawable[i].Get(Components.Position);
					// A stationary entity is snapped to whole units by truncation, so (10.7, -3.2)
					// renders at (10, -3). Moving entities keep their fractional position.
					Vector2D renderPos = Vector2D.Zero.Equals(velocity) ? new Vector2D((int)pos.X, (int)pos.Y) : pos;

					// A null draw animation selects the static icon and the static list, and any
					// other value selects the animated ones.
					if (drawable[i].Get(Components.DrawAnimation) == null)
					{
						var info = new IconsInfo() { Icon = IconModel.Icon(iconId, false, reelId), Position = renderPos, Id = iconId };
						IconRenderObject.DrawableIcons.Add(info);
					}
					else
					{
						var info = new IconsInfo() { Icon = IconModel.Icon(iconId, true, reelId), Position = renderPos, Id = iconId };
						AnimIconRenderObject.DrawableIcons.Add(info);
					}
				}
			}
		}
	}
}
