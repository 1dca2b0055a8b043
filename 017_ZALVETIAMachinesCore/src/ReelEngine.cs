using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using ReelsEngine.Nudging;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Core
{
	/// <summary>
	/// Wraps a private entity engine that runs the reel systems; reel state is kept as bit masks,
	/// one bit per reel index.
	/// </summary>
	public class ReelEngine : IReelEngine, IEntityCacheProvider, IDisposable, IUpdatable
	{
		protected UpdateRenderSystem RenderSystem;
        protected CommandSystem CommandSystem;
        protected AfterBrakingSystem AfterBrakingSystem;
		protected AfterBreakingPortalSystem AfterBreakingPortalSystem;
        protected AnimationSystem AnimationSystem;
		protected BrakingSystem BrakingSystem;
		protected AcceleratingSystem AccelerationSystem;
		protected MovementSystem MovementSystemSystem;
		protected PortalSystem PortalSystem;
		protected SymbolPlacementSystem PlacementSystem;
		protected BrakingCalculationSystem BrakingCalculationSystem;
		protected NudgeReelSystem NudgingReelSystem;

		private bool _active;
		/// <summary>
		/// Bit n is set while reel n is spinning; zero means every reel has stopped.
		/// </summary>
		private int _reelStopMask;
		private int _reelAccelerateMask;
		private int[] _entityVelocityChangeMask;

		private EntityCacheMappingSystem _entityCacheMappingSystem;

		private readonly int _firstLineShift;
		public event Action<int> ReelStoped;
		public event Action SlotsStoped;
		public event Action<int> ReelAccelerated;
		public event Action SlotsAccelerated;
		public event Action<Evtero.Entities.Entity> EntityAccelerated;
		public event Action<Evtero.Entities.Entity> EntityStoped;
		public event Action<Evtero.Entities.Entity> AnimationStarted;
		public event Action<Evtero.Entities.Entity> AnimationStopped;
		public event Action<int> ReelDirectionChange = (a) => { };
		public event Action<ReelEngine> ActiveChanged;

		public bool IsStopped => _reelStopMask == 0;

		public InternalReelsConfig InternalConfig { get; protected set; }
		public ReelsEngine.ReelsSceneObjects.IReelsIconsObject IconRenderObject { get; }
		public ReelsEngine.ReelsSceneObjects.IReelsIconsObject AnimationIconRenderObject { get; }
		public IIconEnumerator IconEnumerator { get; }
		public IReelsConfig ReelConfig { get; }
		public IIconModel IconModel { get; }
		public IEntityCache EntityCache { get; }
		public Evtero.Entities.Engine EntitiesEngine { get; }
		/// <summary>
		/// Milliseconds per engine frame, scaled by game time scale. Example: scale 1 and 60 FPS
		/// gives 1000/60, about 16.67 ms.
		/// </summary>
		private float FrameLength => EntitiesEngine.Game.TimeScale * 1000 / InternalConfig.FPS;
		public bool Active {
			get {
				return _active;
			}
			set {
				if (_active != value)
				{
					_active = value;
					ActiveChanged?.Invoke(this);
				}
			}
		}

		public ReelsEngine.EntityTools.EntityComponentCollection EntityComponents { get; }
		public ReelsEngine.EntityTools.IEntityFactory EntityFactory { get; private set; }

		public ReelEngine(Game game, ReelsEngine.ReelsSceneObjects.IReelsIconsObject iconRenderObject, ReelsEngine.ReelsSceneObjects.IReelsIconsObject animIconRenderObject,
							IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift = false)
		{
			IconModel = iconModel;
			ReelConfig = config;
			IconEnumerator = iconEnumerator;
			IconRenderObject = iconRenderObject;
			AnimationIconRenderObject = animIconRenderObject;
			EntitiesEngine = new Evtero.Entities.Engine(game, 25);
			// A shift of 1 or 0 passed to the entity factory when the enumerator is not a
			// SymbolEnumerator.
			_firstLineShift = fixFirstLineShift ? 1 : 0;
			EntityCache = new DefaultEntityCache(config.ReelCount);
			EntityComponents = new ReelsEngine.EntityTools.EntityComponentCollection(EntitiesEngine);
		}

		public virtual ReelEngine Initialize()
		{
			CreateInternalConfig(ReelConfig);
			EntityFactory = CreateEntityFactory();
			// One counter per reel, used to count per-line direction changes.
			_entityVelocityChangeMask = new int[InternalConfig.ReelCount];

			// Systems must exist before entities, because ConfigureEntities uses the cache mapping
			// system created during CreateSystems.
			CreateSystems();
			CreateEntities();

			return this;
		}

		protected ReelsEngine.EntityTools.IEntityFactory CreateEntityFactory()
		{
			return new ReelsEngine.EntityTools.EntityFactory(EntitiesEngine, EntityComponents, InternalConfig, ReelConfig, IconEnumerator);
		}

		protected virtual void CreateInternalConfig(IReelsConfig config)
		{
			InternalConfig = new InternalReelsConfig(config);
		}

		public virtual void Start(int reelIndex, Evtero.Vector2D velocity, float time)
		{
			// Reel indices must be below 32 for the int masks to hold them.
			_reelStopMask |= (1 << reelIndex);
			_reelAccelerateMask |= (1 << reelIndex);
			// Velocity is converted to units per frame and duration to a frame count. Example: 500
			// ms at 16.67 ms per frame is 30 frames.
			CommandSystem.Start(reelIndex, ToVectorInFrames(velocity), time / FrameLength);
		}

		public virtual void ChangeVelocity(int reelIndex, Evtero.Vector2D velocity, float time)
		{
			CommandSystem.ChangeVelocity(reelIndex, ToVectorInFrames(velocity), time / FrameLength);
		}

		public virtual void Stop(int reelIndex, IEnumerable<int> winTapes)
		{
			// Win tapes are handed to the enumerator before the stop command so braking reads the
			// intended outcome.
			IconEnumerator.SetWinTapes(reelIndex, winTapes);
			CommandSystem.Stop(reelIndex);
		}

        public virtual void StartEntity(int reel, int line, Vector2D velocity, float time)
        {
            // Unlike Start, the time is passed through without conversion to frames.
            CommandSystem.StartEntity(reel, line, ToVectorInFrames(velocity), time);
        }

        public virtual void StopEntity(int reel, int line, int winIndex)
        {
            IconEnumerator.SetWinIndex(reel, line, winIndex);
            CommandSystem.StopEntity(reel, line);
        }

        public virtual void SetVisible(Entity entity, bool isVisible)
        {
            CommandSystem.SetVisible(entity, isVisible);
        }

        public virtual void StartAnimation(Entity entity, string animation, Action onAnimEnded = null)
        {
			if(entity != null)
			{
				CommandSystem.StartAnimation(entity, animation, onAnimEnded);
			}
			else
			{
				// A null entity is ignored; the debugger breaks only when one is attached.
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
			}
        }

		public virtual async Task StartAnimationAsync(Entity entity, string animation, System.Threading.CancellationToken token)
		{
			if (entity == null)
			{
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}

				// With a null entity the returned task completes at once and no animation plays.
				return;
			}

			var taskSource = new TaskCompletionSource<Unit>();
			StartAnimation(entity, animation, () => taskSource.TrySetResult(Unit.Nothing));

			// Cancelling the token cancels the awaited task, but the animation itself is not
			// stopped here.
			using (token.Register(() => taskSource.TrySetCanceled()))
			{
				await taskSource.Task;
			}
		}

        public virtual void StopAnimation(Entity entity, string animation)
        {
			if(entity != null)
			{
				CommandSystem.StopAnimation(entity, animation);
			}
			else
			{
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
			}
        }

        public virtual void StopAllAnimations()
        {
            CommandSystem.StopAllAnimations();
        }

		/// <summary>
		/// Retrieves the entity visible on the slot. NOTE: for best practice, we recommend using slot controller methods instead of this, 
		/// as they are important for bonus configuration (GetIconIndexAt, for example).
		/// </summary>
		/// <param name="reelIndex">The index of the reel in the slot.</param>
		/// <param name="lineIndex">The index of the line in the slot.</param>
		/// <returns>The entity shown in that position in the slot.</returns>
		public virtual Entity GetStopedEntity(int reelIndex, int lineIndex)
		{
			// Returns an entity only once every reel has stopped and both indices are below the
			// configured counts; negative indices are not checked.
			if (_reelStopMask == 0 && reelIndex < InternalConfig.ReelCount && lineIndex < InternalConfig.LineCount)
			{
				//Return null only if is not stopped
				return EntityCache[reelIndex, lineIndex];
			}
			return null;
		}

		/// <summary>
		/// Retrieves the entity at that position as tracked by the after-braking system, whether or not the reels have stopped.
		/// </summary>
		/// <param name="reelIndex">The index of the reel in the slot.</param>
		/// <param name="lineIndex">The index of the line in the slot.</param>
		/// <returns>The entity held by the after-braking system in that position in the slot.</returns>
		public Entity GetForceStopedEntity(int reelIndex, int lineIndex)
		{
			return AfterBrakingSystem.EntityCache[reelIndex, lineIndex];
		}

		/// <summary>
		/// Provides the icon index that would be shown in the slot in that position.
		/// </summary>
		/// <param name="reelIndex">The index of the reel in the slot.</param>
		/// <param name="lineIndex">The index of the line in the slot.</param>
		/// <returns>
		/// Returns the current icon index if the slot is stopped, 
		/// or returns -1 if it is not stopped (To use instead of GetIconIndexAt).
		/// </returns>
		public int GetStopedIconIndex(int reelIndex, int lineIndex)
		{
			var e = GetStopedEntity(reelIndex, lineIndex);
			if (e != null)
			{
				return e.Get(EntityComponents.DrawableIndex);
			}
			// -1 means some reel is still moving or the position is out of range.
			return -1;
		}

		public void NudgeReel(int reel, uint offset, IList<int> winTape, Vector2D velocity)
		{
			// The nudge is queued through the command system instead of running at once, so it
			// runs during the command system's update.
			Action action = () => NudgingReelSystem.NugdeReel(reel, offset, winTape, ToVectorInFrames(velocity));
			CommandSystem.Execute(action);
		}

		protected virtual void OnReelStoped(int reel)
		{
			// Every reel event is queued as a command, so handlers run inside the engine update,
			// not in the raising system.
			_reelStopMask &= ~(1 << reel);
			CommandSystem.Execute(() => ReelStoped?.Invoke(reel));
			// The all-stopped event is queued only when it has subscribers at the moment the last
			// reel stops.
			if (_reelStopMask == 0 && SlotsStoped != null)
			{
				CommandSystem.Execute(() => SlotsStoped?.Invoke());
			}
		}

		protected void OnReelDirectionChange(int reel)
		{
			// The reel event fires once every line entity of the reel has reported a direction
			// change, after which the counter resets to zero.
			if (++_entityVelocityChangeMask[reel] == InternalConfig.LineCount)
			{
				_entityVelocityChangeMask[reel] = 0;
				CommandSystem.Execute(() => ReelDirectionChange.Invoke(reel));
			}
		}

		protected virtual void OnReelAccelerated(int reel)
		{
			_reelAccelerateMask &= ~(1 << reel);
			CommandSystem.Execute(() => ReelAccelerated?.Invoke(reel));
			if (_reelAccelerateMask == 0 && SlotsAccelerated != null)
			{
				CommandSystem.Execute(() => SlotsAccelerated?.Invoke());
			}
		}

		protected virtual void OnEntityAccelerated(Evtero.Entities.Entity entity)
		{
			CommandSystem.Execute(() => EntityAccelerated?.Invoke(entity));
		}

		protected virtual void OnEntityStoped(Evtero.Entities.Entity entity)
		{
			CommandSystem.Execute(()=> EntityStoped?.Invoke(entity));
		}
		protected virtual void OnAnimationStarted(Evtero.Entities.Entity entity)
		{
			CommandSystem.Execute(() => AnimationStarted?.Invoke(entity));
		}

		protected virtual void OnAnimationStopped(Evtero.Entities.Entity entity)
		{
			CommandSystem.Execute(() => AnimationStopped?.Invoke(entity));
		}

		protected virtual void CreateEntities()
		{
			// SymbolEnumerator reels are built line by line and then mapped; other enumerators let
			// the factory create and place all entities.
			if (IconEnumerator is SymbolEnumerator)
			{
				InitializeEntities();
				ConfigureEntities();
			}
			else
			{
				var entities = EntityFactory.CreateAndInitialize(_firstLineShift);
				foreach (var entity in entities)
				{
					var reelIndex = entity.Get(EntityComponents.ReelIndex);
					var lineIndex = entity.Get(EntityComponents.LineIndex);
					EntityCache[reelIndex, lineIndex] = entity;
				}
			}

			// A separate registered entity holds the shared set of running interval actions for
			// animation processing.
			var processAnimationEntity = new Evtero.Entities.Entity(EntitiesEngine);
			processAnimationEntity.Add(EntityComponents.ProcessAnimation, new Evtero.Utils.SetArray<Evtero.Actions.Interval.AbstractIntervalAction>());
			processAnimationEntity.Register();
		}

		protected virtual void InitializeEntities()
		{
			for (int i = 0; i < InternalConfig.ReelCount; i++)
			{
				// Lines are walked bottom up and mapped so that line j sits at mapped index
				// LineCount-1-j. Example: with 3 lines j=0 maps to 2 and j=2 maps to 0.
				for (int j = InternalConfig.LineCount - 1; j >= 0; j--)
				{
					int mappedWinIndex = ReelConfig.LineCount - j - 1;
					var entity = EntityFactory.CreateAndInitialize(i, mappedWinIndex, mappedWinIndex, 0, (uint)j);
					EntityCache[i, mappedWinIndex] = entity;
				}
			}
		}

        protected virtual void ConfigureEntities()
        {
            for (int r = 0; r < ReelConfig.ReelCount; r++)
            {
                for (int l = 0; l < ReelConfig.LineCount; l++)
                {
                    var enumerationIndex = EntityCache[r, l].Get(EntityComponents.EnumerationIndex);
                    IconEnumerator.SetMappedWinIndex(r, l, enumerationIndex);
                }
            }
            // Assumes the enumerator implements IEntityCacheSystemAware; otherwise the mapping
            // system was never created and this call fails.
            _entityCacheMappingSystem.ClearReferences();

            var comparer = new EntityEnumerationComparer(EntityComponents.EnumerationIndex.ComponentIndex);
            for (int reelIndex = 0; reelIndex < InternalConfig.ReelCount; reelIndex++)
            {
                var reelEntities = EntityCache[reelIndex];
                // Sorts the reel's cached entities by enumeration index, so symbols are assigned
                // in enumeration order.
                Array.Sort(reelEntities, comparer);

                foreach (var entity in reelEntities)
                {
                    uint enumerationIndex = entity.Get(EntityComponents.EnumerationIndex);
                    entity.Set(EntityComponents.DrawableIndex, IconEnumerator.GetNext(reelIndex, enumerationIndex));
                }
            }
        }
		protected virtual UpdateRenderSystem CreateRenderSystem()
		{
			return new UpdateRenderSystem(EntitiesEngine, IconModel, IconRenderObject, AnimationIconRenderObject, EntityComponents);
		}

		protected virtual BrakingSystem CreateBrakingSystem()
		{
			return new BrakingSystem(EntitiesEngine, EntityComponents);
		}

		protected virtual NudgeReelSystem CreateNudgeSystem()
		{
			return new NudgeReelSystem(EntitiesEngine, IconEnumerator, InternalConfig, EntityComponents);
		}

		protected virtual void CreateSystems()
		{
			AnimationSystem = new AnimationSystem(EntitiesEngine, IconModel, EntityComponents);
			BrakingSystem = CreateBrakingSystem();
			AccelerationSystem = new AcceleratingSystem(EntitiesEngine, InternalConfig, EntityComponents);
			MovementSystemSystem = new MovementSystem(EntitiesEngine, InternalConfig, EntityComponents);
			PortalSystem = new PortalSystem(EntitiesEngine, InternalConfig, EntityComponents);
			PlacementSystem = new SymbolPlacementSystem(EntitiesEngine, IconEnumerator, InternalConfig, EntityComponents);
			NudgingReelSystem = CreateNudgeSystem();

			AfterBreakingPortalSystem = new AfterBreakingPortalSystem(EntitiesEngine, InternalConfig, EntityComponents);
			RenderSystem = CreateRenderSystem();

			CommandSystem = new CommandSystem(EntitiesEngine, AnimationSystem, BrakingSystem, AccelerationSystem, RenderSystem);
			BrakingCalculationSystem = new BrakingCalculationSystem(EntitiesEngine, InternalConfig, IconEnumerator, EntityComponents);
			AfterBrakingSystem = new AfterBrakingSystem(EntitiesEngine, InternalConfig, IconEnumerator, EntityCache, EntityComponents);
			AfterBrakingSystem.ReelStoped += OnReelStoped;
			AfterBrakingSystem.EntityStoped += OnEntityStoped;
			AccelerationSystem.ReelAccelerated += OnReelAccelerated;
			AccelerationSystem.EntityAccelerated += OnEntityAccelerated;
			BrakingSystem.DirectionChange += OnReelDirectionChange;
			AnimationSystem.OnAnimStarted += OnAnimationStarted;
			AnimationSystem.OnAnimStopped += OnAnimationStopped;

			// Lower UpdateOrder values run earlier in a frame: commands first, then accelerate,
			// brake, move, place symbols, render, and animate last.
			CommandSystem.UpdateOrder = 100;
			AccelerationSystem.UpdateOrder = 200;
			AfterBreakingPortalSystem.UpdateOrder = 250;
			BrakingCalculationSystem.UpdateOrder = 300;
			NudgingReelSystem.UpdateOrder = 350;
			BrakingSystem.UpdateOrder = 400;
			AfterBrakingSystem.UpdateOrder = 500;
			MovementSystemSystem.UpdateOrder = 600;
			PortalSystem.UpdateOrder = 700;
			PlacementSystem.UpdateOrder = 800;
			RenderSystem.UpdateOrder = 9000;
			AnimationSystem.UpdateOrder = 10000;

			AccelerationSystem.Register();
			BrakingCalculationSystem.Register();
			AfterBreakingPortalSystem.Register();
			BrakingSystem.Register();
			AfterBrakingSystem.Register();
			MovementSystemSystem.Register();
			PortalSystem.Register();
			PlacementSystem.Register();
			RenderSystem.Register();
			CommandSystem.Register();
			AnimationSystem.Register();
			NudgingReelSystem.Register();
			// Runs after PlacementSystem exists, since that system may be handed to the
			// enumerator.
			InitializeIconEnumerator();
		}

		protected virtual void InitializeIconEnumerator()
		{
			if (IconEnumerator is ISymbolPlacementSystemAware)
			{
				((ISymbolPlacementSystemAware)IconEnumerator).SymbolPlacementSystem = PlacementSystem;
			}
			if (IconEnumerator is IEntityCacheSystemAware)
			{
				_entityCacheMappingSystem = new EntityCacheMappingSystem(EntitiesEngine, EntityCache, EntityComponents);
				// Ordered between symbol placement (800) and rendering (9000) so the cache
				// reflects the current frame's placement before drawing.
				_entityCacheMappingSystem.UpdateOrder = 1000;
				_entityCacheMappingSystem.Register();
				((IEntityCacheSystemAware)IconEnumerator).EntityCacheMappingSystem = _entityCacheMappingSystem;
			}
		}

		protected Evtero.Vector2D ToVectorInFrames(Evtero.Vector2D vector)
		{
			var frameLength = FrameLength;
			// Converts units per second to units per frame. Example: 1200 units/s at 16.67 ms per
			// frame gives 20 units per frame.
			return new Evtero.Vector2D(vector.X / 1000 * frameLength, vector.Y / 1000 * frameLength);
		}

		public void Update(GameTime time)
		{
			EntitiesEngine?.Update(time);
		}

		public void Dispose()
		{
			EntitiesEngine?.Dispose();
		}
	}
}
