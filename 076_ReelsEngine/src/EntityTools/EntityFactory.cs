/*
 * Creates reel symbol entities and places them on a grid. Each entity gets position, drawable,
 * reel, line and enumeration components and is marked visible. It is registered with the engine
 * only after all of these are attached. The batch overload fills every reel, asking the icon
 * enumerator for initial icons below the configured visible line count and for following icons
 * past it. All positions come from the virtual CalculateEntityPosition.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;

namespace ReelsEngine.EntityTools
{
	public class EntityFactory : IEntityFactory
	{
		private readonly Engine _engine;
		private readonly EntityComponentCollection _entityComponents;
		private readonly InternalReelsConfig _config;
		private readonly IReelsConfig _reelsConfig;
		private readonly IIconEnumerator _iconEnumerator;

		public EntityFactory(Engine entitiesEngine, EntityComponentCollection entityComponents, InternalReelsConfig config, IReelsConfig reelsConfig, IIconEnumerator iconEnumerator)
		{
			_engine = entitiesEngine;
			_entityComponents = entityComponents;
			_config = config;
			_reelsConfig = reelsConfig;
			_iconEnumerator = iconEnumerator;
		}

		public Entity CreateAndInitialize(Int32 reelIndex, Int32 lineIndex, Vector2D position, Int32 drawableIndex, UInt32 enumerationIndex)
		{
			Entity entity = new Entity(_engine);
			entity.Add(_entityComponents.Position, position);
			entity.Add(_entityComponents.DrawableIndex, drawableIndex);
			entity.Add(_entityComponents.ReelIndex, reelIndex);
			entity.Add(_entityComponents.LineIndex, lineIndex);
			entity.Add(_entityComponents.EnumerationIndex, enumerationIndex);
			entity.Add(_entityComponents.Visible, true);
			entity.Register();
			return entity;
		}

		public Entity CreateAndInitialize(Int32 reelIndex, Int32 lineIndex, Int32 lineNumber, Int32 drawableIndex, UInt32 enumerationIndex)
		{
			var position = CalculateEntityPosition(reelIndex, lineNumber);
			return CreateAndInitialize(reelIndex, lineIndex, position, drawableIndex, enumerationIndex);
		}

		public IList<Entity> CreateAndInitialize(Int32 firstLineShift)
		{
			List<Entity> result = new List<Entity>();
			for (Int32 i = 0; i < _config.ReelCount; i++)
			{
				Int32 lineNumber = _config.LineCount - (Int32)(Math.Abs(_config.Offset.Y) / _config.SymbolSize.Y + 1) - firstLineShift;
				for (Int32 j = _config.LineCount - 1; j >= 0; j--)
				{
					var position = CalculateEntityPosition(i, lineNumber);
					// The index counts from 0 up to LineCount - 1 as j counts down, while
					// lineNumber drops by one per entity; lineNumber is also passed on as the line
					// index.
					var newEnumerationIndex = (UInt32)(_config.LineCount - j - 1);
					var drawableIndex = newEnumerationIndex < _reelsConfig.LineCount ? _iconEnumerator.GetInitial(i, newEnumerationIndex) : _iconEnumerator.GetNext(i, newEnumerationIndex);

					var entity = CreateAndInitialize(i, lineNumber, position, drawableIndex, newEnumerationIndex);
					lineNumber--;
					result.Add(entity);
				}
			}
			return result;
		}

		public virtual Vector2D CalculateEntityPosition(Int32 reelIndex, Int32 line)
		{
			// X is rounded up: reel 2 with SymbolSize.X 120.3 and Offset.X 10 gives ceil(250.6) =
			// 251. Y is the line times the symbol height, with no Y offset.
			return new Vector2D((Single)Math.Ceiling(reelIndex * _config.SymbolSize.X + _config.Offset.X), line * _config.SymbolSize.Y);
		}
	}
}
