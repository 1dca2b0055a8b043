/*
 * Reel engine variant that builds its own entity layout and swaps in Slot67-specific systems.
 * CreateEntities makes one entity per reel and line, stores each in both the after-braking cache
 * and this engine's entity cache, and adds one extra entity carrying the animation set.
 * CreateSystems registers a cache mapping system over that cache and replaces the animation and
 * command systems. The constructor then hands the placement system and the mapping system to the
 * icon enumerator when it implements the matching interface.
 */
using System;
using Evtero;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
	internal class Slot67ReelsEngine : ReelsEngine.ReelEngine
	{
		int _directionChangeMask;

		protected IEntityCache entityCache;
		protected EntityCacheMappingSystem entityCacheMappingSystem;

		public Slot67ReelsEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift)
			: base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
		{
			// The cache is created here only if nothing has created it yet; CreateEntities has the
			// same check.
			if (entityCache == null)
				entityCache = new DefaultEntityCache(config.ReelCount);

			ISymbolPlacementSystemAware symbolPlacementSystemAware;
			if ((symbolPlacementSystemAware = IconEnumerator as ISymbolPlacementSystemAware) != null)
				symbolPlacementSystemAware.SymbolPlacementSystem = PlacementSystem;

			IEntityCacheSystemAware entityCacheSystemAware;
			if ((entityCacheSystemAware = IconEnumerator as IEntityCacheSystemAware) != null)
				entityCacheSystemAware.EntityCacheMappingSystem = entityCacheMappingSystem;
		}

		protected override void CreateEntities()
		{
			for (int reelId = 0; reelId < InternalConfig.ReelCount; ++reelId)
			{
				// Starting vertical slot derived from the offset: with LineCount 5, Offset.Y -150
				// and SymbolSize.Y 100 this is 5 - (int)2.5 = 3, so the five entities get y 300,
				// 200, 100, 0 and -100.
				int lineId = InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1.0f);
				// Line indexes run from the last down to 0 while lineId drops by one per entity,
				// so the highest line index gets the largest y.
				for (int activeLineIndex = InternalConfig.LineCount - 1; activeLineIndex >= 0; --activeLineIndex)
				{
					Entity entity = new Evtero.Entities.Entity(EntitiesEngine);
					entity.AddComponent(ComponentNames.Position, new Vector2D((int)Math.Ceiling(reelId * InternalConfig.SymbolSize.X + InternalConfig.Offset.X), lineId * InternalConfig.SymbolSize.Y));
					// The highest line index gets enumeration index 0. Indexes inside the reel
					// config's line count take initial icons from the enumerator, and later ones
					// take next icons.
					var enumerationIndex = (uint)(InternalConfig.LineCount - activeLineIndex - 1);
					int icon = enumerationIndex < ReelConfig.LineCount ? IconEnumerator.GetInitial(reelId, enumerationIndex) : IconEnumerator.GetNext(reelId, enumerationIndex);
					entity.AddComponent<int>(ComponentNames.DrawableIndex, icon);
					entity.AddComponent<int>(ComponentNames.ReelIndex, reelId);
					entity.AddComponent<int>(ComponentNames.LineIndex, activeLineIndex);
					entity.AddComponent<uint>(ComponentNames.EnumerationIndex, enumerationIndex);
					entity.AddComponent<bool>(ComponentNames.Visible, true);
					entity.Register();
					AfterBrakingSystem.EntityCache[reelId, activeLineIndex] = entity;
				
					if (entityCache == null)
						entityCache = new DefaultEntityCache(ReelConfig.ReelCount);

					entityCache[reelId, activeLineIndex] = entity;
					--lineId;
				}
			}

			// This extra entity is not tied to any reel position and holds the shared animation
			// action set.
			Entity complex = new Evtero.Entities.Entity(EntitiesEngine);
			complex.AddComponent<SetArray<Evtero.Actions.Interval.AbstractIntervalAction>>(ComponentNames.ProcessAnimation, new SetArray<Evtero.Actions.Interval.AbstractIntervalAction>());
			complex.Register();
		}

		protected override void CreateSystems()
		{
			base.CreateSystems();

			// The mapping system works over the same cache that CreateEntities fills.
			entityCacheMappingSystem = new EntityCacheMappingSystem(EntitiesEngine, entityCache, EntityComponents);
			entityCacheMappingSystem.UpdateOrder = 1000;
			entityCacheMappingSystem.Register();

			// The replacement animation system reuses the old system's update order and forwards
			// its start and stop events to the engine's handlers.
			int updateOrder = AnimationSystem.UpdateOrder;
			AnimationSystem.Unregister();
			var animSystem = new Slot67AnimationSystem(EntitiesEngine, IconModel, EntityComponents);
			animSystem.UpdateOrder = updateOrder;
			animSystem.OnAnimationStarted += OnAnimationStarted;
			animSystem.OnAnimationStopped += OnAnimationStopped;
			AnimationSystem = animSystem;

			// The command system takes the animation system in its constructor, so it is rebuilt
			// after the swap to hold the new one, keeping the old update order.
			updateOrder = CommandSystem.UpdateOrder;
			CommandSystem.Unregister();
			CommandSystem = new CommandSystem(EntitiesEngine, AnimationSystem, BrakingSystem, AccelerationSystem, RenderSystem);
			CommandSystem.UpdateOrder = updateOrder;
			CommandSystem.Register();

			// The new animation system is registered last, after the command system.
			AnimationSystem.Register();
		}
	}
}
