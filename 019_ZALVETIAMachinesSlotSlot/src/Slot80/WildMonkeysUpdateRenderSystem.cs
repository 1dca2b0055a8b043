/*
 * Rebuilds the draw lists of both icon render objects on each update from entities that have a
 * drawable index and position. A visible entity without a draw animation goes to the static list
 * with its static icon, and one with a draw animation goes to the animated list with its animated
 * icon, each looked up per reel. Invisible entities are skipped.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ReelsEngine.Components;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using Evtero.Actions.Interval;
using Evtero.Utils;
using System;
using Evtero.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
	internal class WildMonkeysUpdateRenderSystem : UpdateRenderSystem
	{
		Filter filter;
		readonly IArrayHolder<Entity> _drawable;

		readonly IIconModel _iconModel;
		readonly IReelsIconsObject _iconRenderObject;
		readonly IReelsIconsObject _animIconRenderObject;

		public WildMonkeysUpdateRenderSystem(Engine entitiesEngine, IIconModel iconModel, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, EntityComponentCollection components)
			: base(entitiesEngine, iconModel, iconRenderObject, animIconRenderObject, components)
		{
			_iconModel = iconModel;
			_iconRenderObject = iconRenderObject;
			_animIconRenderObject = animIconRenderObject;

			// The holder is read again through Array on each Update, so entities added after
			// construction are still drawn.
			filter = entitiesEngine.GetFilterByIndex(Components.DrawableIndex, Components.Position);
			_drawable = entitiesEngine.GetEntities(filter);
		}

		/// <summary>
		/// Sets the Visible flag that Update checks before drawing an entity.
		/// </summary>
		public void SetVisible(Entity entity, bool isVisible)
		{
			entity.Set(Components.Visible, isVisible);
		}

		public override void Update(Evtero.GameTime time)
		{
			Entity[] drawable = _drawable.Array;

			// Both lists are cleared on every update, so icons added elsewhere between updates are
			// dropped.
			if (_animIconRenderObject.DrawableIcons.Count > 0)
			{
				_animIconRenderObject.DrawableIcons.Clear();
			}

			if (_iconRenderObject.DrawableIcons.Count > 0)
			{
				_iconRenderObject.DrawableIcons.Clear();
			}

			for (uint i = 0; i < drawable.Length; i++)
			{
				// The reel index is passed to the icon lookup, so the same icon index can use a
				// different graphic on each reel.
				int iconIndex = drawable[i].Get<int>(Components.DrawableIndex);
				int reelIndex = drawable[i].Get<int>(Components.ReelIndex);

				if (drawable[i].Get<bool>(Components.Visible))
				{
					Vector2D velocity = drawable[i].Get<Vector2D>(Components.Velocity);
					Vector2D originalPosition = drawable[i].Get<Vector2D>(Components.Position);
					// At zero velocity the position is truncated, e.g. (10.7, 3.2) becomes (10, 3)
					// and -0.5 becomes 0; moving entities keep fractional positions.
					Vector2D position = Vector2D.Zero.Equals(velocity) 
						? new Vector2D((int)originalPosition.X, (int)originalPosition.Y)
						: originalPosition;

					
					if (drawable[i].Get<AbstractIntervalAction>(Components.DrawAnimation) == null)
					{
						IconsInfo icon = new IconsInfo()
						{
							Icon = _iconModel.Icon(iconIndex, false, reelIndex),
							Position = position,
							Id = iconIndex
						};

						_iconRenderObject.DrawableIcons.Add(icon);
					}
					else
					{
						IconsInfo icon = new IconsInfo()
						{
							Icon = _iconModel.Icon(iconIndex, true, reelIndex),
							Position = position,
							Id = iconIndex
						};

						_animIconRenderObject.DrawableIcons.Add(icon);
					}
				}
			}
		}
	}
}
