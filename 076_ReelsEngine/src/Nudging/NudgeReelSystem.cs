/*
 * Moves a reel by a whole number of symbols after it is told to nudge. NugdeReel hands the win
 * tape to the icon enumerator. It then tags each matching entity on that reel with a
 * NudgeCalculationInfo, a velocity and a relocated flag. The next Update turns each tagged entity
 * into its final state: a constant-speed interpolation, a snapped final position and a new
 * enumeration index. After that, the tag is removed.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine.Components;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Nudging
{
	public class NudgeReelSystem : AbstractSystem
	{
		protected readonly IIconEnumerator Enumerator;
		protected readonly EntityComponentCollection Components;
		protected readonly Evtero.Utils.IArrayHolder<Entity> Shifted;
		protected readonly Evtero.Utils.IArrayHolder<Entity> Stoppable;
		protected IReelsConfig Config { get; }
		protected readonly float SymbolHeight;

		public NudgeReelSystem(Engine engine, IIconEnumerator enumerator, IReelsConfig config, EntityComponentCollection components) : base(engine)
		{
			Config = config;
			Enumerator = enumerator;
			Components = components;

			SymbolHeight = config.SymbolSize.Y;

			var shiftCalculationBaseFilter = engine.GetFilterByIndex(Components.NudgeCalculationInfo, Components.ReelIndex);
			Shifted = engine.GetEntities(shiftCalculationBaseFilter);

			var stoppableBaseFilter = engine.GetFilterByIndex(Components.ReelIndex, Components.Position);
			Stoppable = engine.GetEntities(stoppableBaseFilter);
		}

		public override void Update(GameTime time)
		{
			var shifted = Shifted.Array;
			if (shifted.Length == 0) return;
			foreach (var entity in shifted)
			{
				var info = entity.Get(Components.NudgeCalculationInfo);
				var ySpeed = info.Velocity.Y;
				var position = entity.Get(Components.Position);
				Int32 offsetSign = Math.Sign(ySpeed);
				// Travel time for the offset at constant speed: SymbolHeight 100, offset 2 and
				// speed -400 give 200 / 400 = 0.5.
				var addingTime = Math.Abs(new Vector2D(0, offsetSign * SymbolHeight * info.EnumerationOffset).Y / ySpeed);
				var speed = new Vector2D(0, ySpeed);
				// The start and end speeds are the same, so the shift runs at constant speed for
				// addingTime.
				var shift = new VelocityInterpolation().WithParameters(addingTime, speed, speed, Vector2D.LinearInterpolationDelegate).WithTimeFunction(MathHelper.LinearFloatInterpolationDelegate);

				// Slot index from the current Y: Y 250 with height 100 gives 2, and Y -30 gives
				// -1; only non-negative slots are reported to the enumerator.
				var curretntPositionInReel = (int)Math.Floor(position.Y / SymbolHeight);
				var newEnumerationIndex = entity.Get(Components.EnumerationIndex) + (UInt32)(info.EnumerationOffset * offsetSign);
				if (curretntPositionInReel >= 0)
				{
					Enumerator.SetMappedWinIndex(entity.Get(Components.ReelIndex), curretntPositionInReel, newEnumerationIndex);
				}
				//Final state of the entity
				entity.Add(Components.PositionInReel, curretntPositionInReel);
				entity.Add(Components.CalculationReady, true);
				entity.Add(Components.BrakingInterpolate, shift);
				entity.Add(Components.FinalPosition, new Vector2D(position.X, curretntPositionInReel * SymbolHeight));
				entity.Add(Components.FinalEnumerationIndex, newEnumerationIndex);
				// Removed last, so the entity no longer matches the Shifted filter once its final
				// components are in place.
				entity.Remove(Components.NudgeCalculationInfo);
			}
		}
		public virtual void NugdeReel(Int32 reel, UInt32 offset, IList<Int32> winTape, Vector2D velocity)
		{
			Enumerator.SetWinTapes(reel, winTape);
			foreach (var e in Stoppable.Array)
			{
				if (reel == e.Get(Components.ReelIndex))
				{
					NudgeCalculationInfo info = new NudgeCalculationInfo { EnumerationOffset = offset, Velocity = velocity };
					e.Add(Components.RelocatedFlag, 0);
					e.Add(Components.NudgeCalculationInfo, info);
					e.Add(Components.Velocity, velocity);
				}
			}
		}
	}
}
