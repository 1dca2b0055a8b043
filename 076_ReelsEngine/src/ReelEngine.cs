/*
 * Runs slot reels as entities on an entity-system engine. The constructor stores its collaborators
 * and creates the engine, cache and component collection. Initialize must then be called before
 * any command: it builds the internal config, entity factory, systems and entities. Public
 * commands are queued on the CommandSystem, with speeds and durations converted into per-frame
 * units. The systems report stops, accelerations and direction changes back to handlers here,
 * which keep per-reel bit masks and queue the public events through CommandSystem.Execute, while
 * Update advances the engine.
 */
using System;
using System.Collections.Generic;

using Evtero;
using Evtero.Entities;

using ReelsEngine.EntityTools;
using ReelsEngine.Systems;
using ReelsEngine.Nudging;
using ReelsEngine.ReelsSceneObjects;


namespace ReelsEngine
{
	public class ReelEngine : IEntityCacheProvider, IDisposable
	{
		/// <summary>
		/// Holds 1 when fixFirstLineShift is set and 0 otherwise; it is used only when the factory
		/// creates all entities at once (non-SymbolEnumerator path).
		/// </summary>
		private readonly int _firstLineShift;

		public InternalReelsConfig InternalConfig { get; protected set; }

		public IReelsIconsObject IconRenderObject { get; }

		public IReelsIconsObject AnimationIconRenderObject { get; }

		public IIconEnumerator IconEnumerator { get; }

		public IReelsConfig ReelConfig { get; }

		public IIconModel IconModel { get; }

		public IEntityCache EntityCache { get; }

		public Engine EntitiesEngine { get; }

		/// <summary>
		/// One frame in milliseconds, scaled by the game's time scale; for example FPS 50 and
		/// TimeScale 1 give 20 ms. It is read on every conversion, so a changed TimeScale affects
		/// only commands issued afterwards.
		/// </summary>
		private float FrameLength
		{
			get { return EntitiesEngine.Game.TimeScale * 1000F / InternalConfig.FPS; }
		}

		protected UpdateRenderSystem RenderSystem;
		protected CommandSystem CommandSystem;
		protected AfterBrakingSystem AfterBrakingSystem;
		protected AnimationSystem AnimationSystem;
		protected BrakingSystem BrakingSystem;
		protected AcceleratingSystem AccelerationSystem;
		protected MovementSystem MovementSystemSystem;
		protected PortalSystem PortalSystem;
		protected SymbolPlacementSystem PlacementSystem;
		protected BrakingCalculationSystem BrakingCalculationSystem;
		protected NudgeReelSystem NudgingReelSystem;

		public event Action<int> ReelStoped;

		public event Action SlotsStoped;

		public event Action<int> ReelAccelerated;

		public event Action SlotsAccelerated;

		public event Action<Entity> EntityAccelerated;

		public event Action<Entity> EntityStoped;

		public event Action<Entity> AnimationStarted;

		public event Action<Entity> AnimationStopped;

		/// <summary>
		/// Starts with an empty handler, which is why OnReelDirectionChange can invoke it without a
		/// null check.
		/// </summary>
		public event Action<int> ReelDirectionChange = (a => { });

		public event Action<ReelEngine> ActiveChanged;

		private bool _active;

		/// <summary>Whether every reel started has stopped.</summary>
		public bool IsStopped => _reelStopMask == 0;

		public bool Active
		{
			get
			{
				return _active;
			}
			set
			{
				if (_active != value)
				{
					_active = value;
					ActiveChanged?.Invoke(this);
				}
			}
		}

		/// <summary>
		/// One bit per reel, set by Start and cleared by OnReelStoped; zero means no started reel
		/// is still moving.
		/// </summary>
		int _reelStopMask;
		int _reelAccelerateMask;
		/// <summary>
		/// Per-reel count of direction-change notifications, reset to zero each time it reaches
		/// LineCount.
		/// </summary>
		int[] _entityVelocityChangeMask;
		/// <summary>
		/// Created only when the icon enumerator implements IEntityCacheSystemAware.
		/// </summary>
		EntityCacheMappingSystem _entityCacheMappingSystem;

		public EntityComponentCollection EntityComponents { get; }
		public IEntityFactory EntityFactory { get; private set; }

		public ReelEngine( Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift = false )
		{
			IconModel = iconModel;
			ReelConfig = config;
			IconEnumerator = iconEnumerator;
			IconRenderObject = iconRenderObject;
			AnimationIconRenderObject = animIconRenderObject;
			EntitiesEngine = new Engine( game, 25 );

			_firstLineShift = fixFirstLineShift ? 1 : 0;
			EntityCache = new DefaultEntityCache( config.ReelCount );
			EntityComponents = new EntityComponentCollection( EntitiesEngine );
		}

		/// <summary>
		/// The order matters: the factory needs InternalConfig, the mask array is sized from
		/// ReelCount, and systems must exist before entities because ConfigureEntities uses the
		/// mapping system set up in CreateSystems.
		/// </summary>
		public virtual ReelEngine Initialize()
		{
			CreateInternalConfig( ReelConfig );
			EntityFactory = CreateEntityFactory();
			_entityVelocityChangeMask = new int[InternalConfig.ReelCount];
			CreateSystems();
			CreateEntities();
			return this;
		}

		protected IEntityFactory CreateEntityFactory()
		{
			return new EntityFactory( EntitiesEngine, EntityComponents, InternalConfig, ReelConfig, IconEnumerator );
		}

		protected virtual void CreateInternalConfig( IReelsConfig config )
		{
			InternalConfig = new InternalReelsConfig( config );
		}

		/// <summary>
		/// Sets the reel's bit in both masks before queuing, so the stop and acceleration handlers
		/// have a bit to clear. With a 20 ms frame, a duration of 1000 ms becomes 50 frames.
		/// </summary>
		public virtual void Start( int reelIndex, Vector2D velocity, float time )
		{
			_reelStopMask |= 1 << reelIndex;
			_reelAccelerateMask |= 1 << reelIndex;
			CommandSystem.Start( reelIndex, ToVectorInFrames( velocity ), time / FrameLength );
		}

		public virtual void ChangeVelocity( int reelIndex, Vector2D velocity, float time )
		{
			CommandSystem.ChangeVelocity( reelIndex, ToVectorInFrames( velocity ), time / FrameLength );
		}

		/// <summary>
		/// The win tapes go to the icon enumerator before the stop is queued.
		/// </summary>
		public virtual void Stop( int reelIndex, IEnumerable<int> winTapes )
		{
			IconEnumerator.SetWinTapes( reelIndex, winTapes );
			CommandSystem.Stop( reelIndex );
		}

		public virtual void StartEntity( int reel, int line, Vector2D velocity, float time )
		{
			// Duration is turned from milliseconds into frames, as in Start and ChangeVelocity.
			CommandSystem.StartEntity( reel, line, ToVectorInFrames( velocity ), time / FrameLength );
		}

		/// <summary>
		/// The win index is set on the enumerator before the entity stop is queued.
		/// </summary>
		public virtual void StopEntity( int reel, int line, int winIndex )
		{
			IconEnumerator.SetWinIndex( reel, line, winIndex );
			CommandSystem.StopEntity( reel, line );
		}

		public virtual void SetVisible( Entity entity, bool isVisible )
		{
			CommandSystem.SetVisible( entity, isVisible );
		}

		/// <summary>
		/// A null entity queues nothing; it breaks into an attached debugger and is otherwise
		/// ignored.
		/// </summary>
		public virtual void StartAnimation( Entity entity, string animation, Action onAnimEnded = null )
		{
			if( entity != null )
			{
				CommandSystem.StartAnimation( entity, animation, onAnimEnded );
			}
			else
			{
				if( System.Diagnostics.Debugger.IsAttached )
				{
					System.Diagnostics.Debugger.Break();
				}
			}
		}

		public virtual void StopAnimation( Entity entity, string animation )
		{
			if( entity != null )
			{
				CommandSystem.StopAnimation( entity, animation );
			}
			else
			{
				if( System.Diagnostics.Debugger.IsAttached )
				{
					System.Diagnostics.Debugger.Break();
				}
			}
		}

		public virtual void StopAllAnimations()
		{
			CommandSystem.StopAllAnimations();
		}

		/// <summary>
		/// Returns null while any started reel is still moving or when an index is at or above the
		/// configured count.
		/// </summary>
		public virtual Entity GetStopedEntity( int reelIndex, int lineIndex )
		{
			if( _reelStopMask == 0
				&& reelIndex < InternalConfig.ReelCount
				&& lineIndex < InternalConfig.LineCount )
			{
				return EntityCache[reelIndex, lineIndex];
			}

			return null;
		}

		/// <summary>
		/// Reads the AfterBrakingSystem's own cache, with no stop-mask or range check.
		/// </summary>
		public Entity GetForceStopedEntity( int reelIndex, int lineIndex )
		{
			return AfterBrakingSystem.EntityCache[reelIndex, lineIndex];
		}

		/// <summary>
		/// A one-line engine's force-stopped entity on a reel (its only line).
		/// </summary>
		public Entity GetForceStopedEntity( int reelIndex )
		{
			return GetForceStopedEntity( reelIndex, 0 );
		}

		public int GetStopedIconIndex( int reelIndex, int lineIndex )
		{
			var entity = GetStopedEntity( reelIndex, lineIndex );
			// Gives -1 whenever GetStopedEntity returns null.
			return ( entity != null ) ? entity.Get<int>( EntityComponents.DrawableIndex ) : -1;
		}

		public void NudgeReel( int reel, uint offset, IList<int> winTape, Vector2D velocity )
		{
			// The nudge runs later as a queued action, and the velocity is converted to per-frame
			// units when that action runs, not when it is queued.
			Action action = () => NudgingReelSystem.NugdeReel( reel, offset, winTape, ToVectorInFrames( velocity ) );
			CommandSystem.Execute( action );
		}

		/// <summary>
		/// Clears the reel's bit and queues ReelStoped; SlotsStoped is queued only when this clears
		/// the last bit and a handler is subscribed at that moment.
		/// </summary>
		protected virtual void OnReelStoped( int reel )
		{
			_reelStopMask &= ~( 1 << reel );
			CommandSystem.Execute( () => ReelStoped?.Invoke( reel ) );

			if( _reelStopMask == 0 && SlotsStoped != null )
			{
				CommandSystem.Execute( () => SlotsStoped?.Invoke() );
			}
		}

		/// <summary>
		/// Fires once per LineCount notifications for a reel: with 3 lines, the third call resets
		/// the count to 0 and queues ReelDirectionChange.
		/// </summary>
		protected void OnReelDirectionChange( int reel )
		{
			if( ++_entityVelocityChangeMask[reel] == InternalConfig.LineCount )
			{
				_entityVelocityChangeMask[reel] = 0;
				CommandSystem.Execute( () => ReelDirectionChange.Invoke( reel ) );
			}
		}

		/// <summary>
		/// Mirrors OnReelStoped for acceleration: clears the reel's bit, queues ReelAccelerated,
		/// and queues SlotsAccelerated when the mask reaches zero.
		/// </summary>
		protected virtual void OnReelAccelerated( int reel )
		{
			_reelAccelerateMask &= ~( 1 << reel );
			CommandSystem.Execute( () => ReelAccelerated?.Invoke( reel ) );

			if( _reelAccelerateMask == 0 && SlotsAccelerated != null )
			{
				CommandSystem.Execute( () => SlotsAccelerated?.Invoke() );
			}
		}

		protected virtual void OnEntityAccelerated( Entity entity )
		{
			CommandSystem.Execute( () => EntityAccelerated?.Invoke( entity ) );
		}

		protected virtual void OnEntityStoped( Entity entity )
		{
			CommandSystem.Execute( () => EntityStoped?.Invoke( entity ) );
		}

		protected virtual void OnAnimationStarted( Entity entity )
		{
			CommandSystem.Execute( () => AnimationStarted?.Invoke( entity ) );
		}

		protected virtual void OnAnimationStopped( Entity entity )
		{
			CommandSystem.Execute( () => AnimationStopped?.Invoke( entity ) );
		}

		/// <summary>
		/// A SymbolEnumerator gets per-position creation and then configuration. Otherwise the
		/// factory creates every entity at once and each is cached at the reel and line read from
		/// its own components.
		/// </summary>
		protected virtual void CreateEntities()
		{
			if( IconEnumerator is SymbolEnumerator )
			{
				InitializeEntities();
				ConfigureEntities();
			}
			else
			{
				var entities = EntityFactory.CreateAndInitialize( _firstLineShift );

				foreach( var entity in entities )
				{
					var reel = entity.Get<int>( EntityComponents.ReelIndex );
					var line = entity.Get<int>( EntityComponents.LineIndex );
					EntityCache[reel, line] = entity;
				}
			}

			// An extra entity holding an empty ProcessAnimation set is registered after the reel
			// entities on both paths.
			var service = new Entity( EntitiesEngine );
			service.Add( EntityComponents.ProcessAnimation, new Evtero.Utils.SetArray<Evtero.Actions.Interval.AbstractIntervalAction>() );
			service.Register();
		}

		protected virtual void InitializeEntities()
		{
			for( var reel = 0; reel < InternalConfig.ReelCount; reel++ )
			{
				for( var line = InternalConfig.LineCount - 1; line >= 0; line-- )
				{
					var l = ReelConfig.LineCount - line - 1;
					var entity = EntityFactory.CreateAndInitialize( reel, l, l, 0, (uint)line );
					EntityCache[reel, l] = entity;
				}
			}
		}

		/// <summary>
		/// First, each position's EnumerationIndex is given to the enumerator as its mapped win
		/// index. Then the mapping system's references are cleared, each reel's line array is
		/// sorted by EnumerationIndex, and drawable indices are assigned from GetNext in that
		/// sorted order.
		/// </summary>
		protected virtual void ConfigureEntities()
		{
			for( var reel = 0; reel < ReelConfig.ReelCount; reel++ )
			{
				for( var line = 0; line < ReelConfig.LineCount; line++ )
				{
					var winIndex = EntityCache[reel, line].Get<uint>( EntityComponents.EnumerationIndex );
					IconEnumerator.SetMappedWinIndex( reel, line, winIndex );
				}
			}

			_entityCacheMappingSystem.ClearReferences();
			var comparer = new EntityEnumerationComparer( EntityComponents.EnumerationIndex.ComponentIndex );

			for( var reel = 0; reel < InternalConfig.ReelCount; reel++ )
			{
				var lineArray = EntityCache[reel];

				Array.Sort( lineArray, comparer );
				foreach( var entity in lineArray )
				{
					uint winIndex = entity.Get<uint>( EntityComponents.EnumerationIndex );
					entity.Set<int>( EntityComponents.DrawableIndex, IconEnumerator.GetNext( reel, winIndex ) );
				}
			}
		}

		protected virtual UpdateRenderSystem CreateRenderSystem()
		{
			return new UpdateRenderSystem( EntitiesEngine,
										   IconModel,
										   IconRenderObject,
										   AnimationIconRenderObject,
										   EntityComponents );
		}

		protected virtual BrakingSystem CreateBrakingSystem()
		{
			return new BrakingSystem( EntitiesEngine, EntityComponents );
		}

		protected virtual NudgeReelSystem CreateNudgeSystem()
		{
			return new NudgeReelSystem( EntitiesEngine, IconEnumerator, InternalConfig, EntityComponents );
		}

		/// <summary>
		/// All systems are built, their events are wired to this engine's handlers, and UpdateOrder
		/// values are set from CommandSystem (100) through the movement stages to RenderSystem
		/// (9000) and AnimationSystem (10000). Registration order differs from these values.
		/// </summary>
		protected virtual void CreateSystems()
		{
			AnimationSystem = new AnimationSystem( EntitiesEngine, IconModel, EntityComponents );
			BrakingSystem = CreateBrakingSystem();
			AccelerationSystem = new AcceleratingSystem( EntitiesEngine, InternalConfig, EntityComponents );
			MovementSystemSystem = new MovementSystem( EntitiesEngine, InternalConfig, EntityComponents );
			PortalSystem = new PortalSystem( EntitiesEngine, InternalConfig, EntityComponents );
			PlacementSystem = new SymbolPlacementSystem( EntitiesEngine, IconEnumerator, InternalConfig, EntityComponents );
			NudgingReelSystem = CreateNudgeSystem();

			RenderSystem = CreateRenderSystem();
			// CommandSystem takes the animation, braking, acceleration and render systems, so
			// those must be created first.
			CommandSystem = new CommandSystem( EntitiesEngine, AnimationSystem, BrakingSystem, AccelerationSystem, RenderSystem );
			BrakingCalculationSystem = new BrakingCalculationSystem( EntitiesEngine, InternalConfig, IconEnumerator, EntityComponents );
			AfterBrakingSystem = new AfterBrakingSystem( EntitiesEngine, InternalConfig, IconEnumerator, EntityCache, EntityComponents );

			AfterBrakingSystem.ReelStoped += OnReelStoped;
			AfterBrakingSystem.EntityStoped += OnEntityStoped;
			AccelerationSystem.ReelAccelerated += OnReelAccelerated;
			AccelerationSystem.EntityAccelerated += OnEntityAccelerated;
			BrakingSystem.DirectionChange += OnReelDirectionChange;
			AnimationSystem.OnAnimStarted += OnAnimationStarted;
			AnimationSystem.OnAnimStopped += OnAnimationStopped;

			CommandSystem.UpdateOrder = 100;
			AccelerationSystem.UpdateOrder = 200;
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
			BrakingSystem.Register();
			AfterBrakingSystem.Register();
			MovementSystemSystem.Register();
			PortalSystem.Register();
			PlacementSystem.Register();
			RenderSystem.Register();
			CommandSystem.Register();
			AnimationSystem.Register();
			NudgingReelSystem.Register();

			// Runs last because it hands the finished PlacementSystem to the enumerator.
			InitializeIconEnumerator();
		}

		protected virtual void InitializeIconEnumerator()
		{
			var symbolPlacementSystemAware = IconEnumerator as ISymbolPlacementSystemAware;
			if( symbolPlacementSystemAware != null )
			{
				symbolPlacementSystemAware.SymbolPlacementSystem = PlacementSystem;
			}

			var entityCacheSystemAware = IconEnumerator as IEntityCacheSystemAware;
			if( entityCacheSystemAware != null )
			{
				_entityCacheMappingSystem = new EntityCacheMappingSystem( EntitiesEngine, EntityCache, EntityComponents );
				// Places the mapping system at 1000, between PlacementSystem (800) and
				// RenderSystem (9000).
				_entityCacheMappingSystem.UpdateOrder = 1000;
				_entityCacheMappingSystem.Register();

				entityCacheSystemAware.EntityCacheMappingSystem = _entityCacheMappingSystem;
			}
		}

		/// <summary>
		/// Turns a per-second vector into per-frame units: 500 per second with a 20 ms frame gives
		/// 500 / 1000 * 20 = 10 per frame.
		/// </summary>
		protected Vector2D ToVectorInFrames( Vector2D vector )
		{
			var l_FrameLength = FrameLength;
			return new Vector2D( vector.X / 1000 * l_FrameLength, vector.Y / 1000 * l_FrameLength );
		}

		public void Update( GameTime time )
		{
			EntitiesEngine?.Update( time );
		}

		public void Dispose()
		{
			EntitiesEngine?.Dispose();
		}
	}
}
