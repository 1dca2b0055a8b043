using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;

namespace ZALVETIA.Machines.Core
{
	/// <summary>
	/// A set of reels as the machines drive them: spin events, the symbols at rest and their
	/// animations; it is updated each frame (a machine's module hands it on as its updatable).
	/// </summary>
	public interface IReelEngine : IEntityCacheProvider, IDisposable, ZALVETIA.Machines.Shared.Slot.Common.Environment.IUpdatable
	{
		event Action<int> ReelStoped;
		event Action SlotsAccelerated;

		InternalReelsConfig InternalConfig { get; }
		IReelsConfig ReelConfig { get; }
		IIconModel IconModel { get; }
		Engine EntitiesEngine { get; }
		EntityComponentCollection EntityComponents { get; }
		IEntityFactory EntityFactory { get; }
		bool Active { get; set; }

		void StartAnimation(Entity entity, string animation, Action onAnimEnded = null);
		void StopAnimation(Entity entity, string animation);
		void StopAllAnimations();
		Entity GetStopedEntity(int reelIndex, int lineIndex);
		Entity GetForceStopedEntity(int reelIndex, int lineIndex);
		void NudgeReel(int reel, uint offset, IList<int> winTape, Vector2D velocity);
	}
}
