/*
 * Gives typed, named access to entity components. Each EntityComponent wraps one engine Index, and
 * the generic subclass adds, sets, gets and removes a value of type T on an entity. Add and Remove
 * go through the component name, while Set and Get use the Index itself. EntityComponentCollection
 * resolves every index once from an Engine by its ComponentNames entry and exposes each as a
 * read-only field, so code holding the collection reaches any component without a name lookup.
 */
using System;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using ReelsEngine.Components;
using ReelsEngine.Nudging;

namespace ReelsEngine.EntityTools
{
	/// <summary>
	/// The untyped base keeps only the resolved Index, which is enough for filters and for Get
	/// calls where the caller names the type.
	/// </summary>
	public class EntityComponent
	{
		public readonly Index ComponentIndex;

		public EntityComponent(Index componentIndex)
		{
			ComponentIndex = componentIndex;
		}
	}

	public class EntityComponent<T> : EntityComponent
	{
		public EntityComponent(Index componentIndex) : base(componentIndex) { }

		/// <summary>
		/// Goes through the component name rather than the Index, the same route Remove uses.
		/// </summary>
		public void Add(Entity entity, T value)
		{
			entity.AddComponent(ComponentIndex.ComponentName, value);
		}

		public void Set(Entity entity, T value)
		{
			entity.Set(ComponentIndex, value);
		}

		/// <summary>
		/// Through this wrapper the value is read as T, the type fixed when the collection declared
		/// the field.
		/// </summary>
		public T Get(Entity entity)
		{
			return entity.Get<T>(ComponentIndex);
		}

		public void Remove(Entity entity)
		{
			entity.RemoveComponent(ComponentIndex.ComponentName);
		}

		/// <summary>
		/// Returns the component name, so a wrapper prints as its name.
		/// </summary>
		public override string ToString()
		{
			return ComponentIndex.ComponentName;
		}
	}

	/// <summary>
	/// Each field's generic argument fixes the value type its wrapper reads and writes. For
	/// example, DrawableIndex and LineIndex hold Int32, while EnumerationIndex and
	/// FinalEnumerationIndex hold UInt32.
	/// </summary>
	public class EntityComponentCollection
	{
		public readonly EntityComponent<VelocityInterpolation> AccelerationInterpolate;
		public readonly EntityComponent<Boolean> AfterBraking;
		public readonly EntityComponent<BrakingCalculationInfo> BrakingCalculationInfo;
		public readonly EntityComponent<VelocityInterpolation> BrakingInterpolate;
		public readonly EntityComponent<Tuple<Int32, Int32>> Cached;
		public readonly EntityComponent<Boolean> CalculationReady;
		public readonly EntityComponent<Int32> DrawableIndex;
		public readonly EntityComponent<AbstractIntervalAction> DrawAnimation;
		public readonly EntityComponent<UInt32> EnumerationIndex;
		public readonly EntityComponent<UInt32> FinalEnumerationIndex;
		public readonly EntityComponent<Vector2D> FinalPosition;
		public readonly EntityComponent<Int32> LineIndex;
		public readonly EntityComponent<Vector2D> MaxVelocity;
		public readonly EntityComponent<NudgeCalculationInfo> NudgeCalculationInfo;
		public readonly EntityComponent<Vector2D> Position;
		public readonly EntityComponent<Int32> PositionInReel;
		public readonly EntityComponent<Evtero.Utils.SetArray<AbstractIntervalAction>> ProcessAnimation;
		public readonly EntityComponent<Int32> ReelIndex;
		public readonly EntityComponent<Int32> RelocatedFlag;
		public readonly EntityComponent<Vector2D> Velocity;
		public readonly EntityComponent<Boolean> Visible;

		public EntityComponentCollection(Engine engine)
		{
			AccelerationInterpolate = new EntityComponent<VelocityInterpolation>(engine.GetComponentIndex(ComponentNames.AccelerationInterpolate));
			AfterBraking = new EntityComponent<Boolean>(engine.GetComponentIndex(ComponentNames.AfterBraking));
			BrakingCalculationInfo = new EntityComponent<BrakingCalculationInfo>(engine.GetComponentIndex(ComponentNames.BrakingCalculationInfo));
			BrakingInterpolate = new EntityComponent<VelocityInterpolation>(engine.GetComponentIndex(ComponentNames.BrakingInterpolate));
			Cached = new EntityComponent<Tuple<Int32, Int32>>(engine.GetComponentIndex(ComponentNames.Cached));
			// The CalculationReady field is bound to the CalculationReadyFlag name, so the field
			// and the name differ here.
			CalculationReady = new EntityComponent<Boolean>(engine.GetComponentIndex(ComponentNames.CalculationReadyFlag));
			DrawableIndex = new EntityComponent<Int32>(engine.GetComponentIndex(ComponentNames.DrawableIndex));
			DrawAnimation = new EntityComponent<AbstractIntervalAction>(engine.GetComponentIndex(ComponentNames.DrawAnimation));
			EnumerationIndex = new EntityComponent<UInt32>(engine.GetComponentIndex(ComponentNames.EnumerationIndex));
			FinalEnumerationIndex = new EntityComponent<UInt32>(engine.GetComponentIndex(ComponentNames.FinalEnumerationIndex));
			FinalPosition = new EntityComponent<Vector2D>(engine.GetComponentIndex(ComponentNames.FinalPosition));
			LineIndex = new EntityComponent<Int32>(engine.GetComponentIndex(ComponentNames.LineIndex));
			MaxVelocity = new EntityComponent<Vector2D>(engine.GetComponentIndex(ComponentNames.MaxVelocity));
			NudgeCalculationInfo = new EntityComponent<NudgeCalculationInfo>(engine.GetComponentIndex(ComponentNames.NudgeCalculationInfo));
			Position = new EntityComponent<Vector2D>(engine.GetComponentIndex(ComponentNames.Position));
			PositionInReel = new EntityComponent<Int32>(engine.GetComponentIndex(ComponentNames.PositionInReel));
			ProcessAnimation = new EntityComponent<Evtero.Utils.SetArray<AbstractIntervalAction>>(engine.GetComponentIndex(ComponentNames.ProcessAnimation));
			ReelIndex = new EntityComponent<Int32>(engine.GetComponentIndex(ComponentNames.ReelIndex));
			// RelocatedFlag is stored as an Int32, not a Boolean like AfterBraking,
			// CalculationReady and Visible.
			RelocatedFlag = new EntityComponent<Int32>(engine.GetComponentIndex(ComponentNames.RelocatedFlag));
			Velocity = new EntityComponent<Vector2D>(engine.GetComponentIndex(ComponentNames.Velocity));
			Visible = new EntityComponent<Boolean>(engine.GetComponentIndex(ComponentNames.Visible));
		}
	}
}
