/*
 * Base game component that keeps its lifecycle, display and profiling flags packed into one uint
 * bit set, publishes its properties through static reflection maps, and hands disposal of owned
 * objects to the Game's dispose collector. Initialize and InitializeAsync set BeginInitialize and
 * Initialized, Deinitialize clears both, and Dispose runs Deinitialize, then Dispose(true), then
 * marks the component disposed. The Active and Visible setters raise their events only when the
 * bit actually flips, and Hidden drives both of them. Under PROFILE, BeginBatchMeasurement and
 * EndBatchMeasurement compare draw call counts around the component's drawing to record whether it
 * broke a batch and why, storing the reason in the bits above the InterruptBatch flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Evtero.Utils;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Audio;
using Evtero.Dev;

namespace Evtero.Components
{
    public class GameComponent : IReflectComponent, IDisposable
    {
        /// <summary>
        /// Flag bits kept in _states. Bits 0 to 5 are lifecycle and display flags, bit 8 marks a
        /// batch interruption, and the bits above it hold the interrupt reason written by
        /// EndBatchMeasurement.
        /// </summary>
        private static class GameComponentState
        {
            public const uint Active = 1U;
            public const uint Visible = 1U << 1;

            public const uint Initialized = 1U << 2;
            public const uint BeginInitialize = 1U << 3;

            public const uint Disposed = 1U << 4;

            public const uint InUpdateRenderLoop = 1U << 5;

            public const uint InterruptBatch = 1U << 8;
        }

        private int _drawOrder = 0;
        public readonly Game Game;

        public string Id;
        public IDictionary<string, object> Tags;

        /// <summary>
        /// New components start Active and Visible but are neither initialized nor disposed.
        /// </summary>
        private uint _states = GameComponentState.Active | GameComponentState.Visible;
        
        /// <summary>
        /// One past the position MathHelper.BitPos reports for InterruptBatch, so the packed reason
        /// sits directly above that flag and does not overlap it.
        /// </summary>
        private static readonly int InterruptBatchShift 
            = MathHelper.BitPos(GameComponentState.InterruptBatch) + 1;

        // Begin reflection
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());
        public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());
        /// <summary>
        /// The accessors are virtual so a derived class can return its own static maps and
        /// reflection sees its extra registrations instead of only these.
        /// </summary>
        public virtual PropertyMap GetPropertyMap() => PropertyMap;
        public virtual MethodMap GetMethodMap() => MethodMap;       
        public virtual ComponentMap GetComponentMap() => ComponentMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Setters go through the public properties, so setting Visible or Active through the
            // map raises the change events, while the DrawOrder getter reads the field directly.
            // Id is registered without the extra last argument the other entries pass.
            map.Register<GameComponent, string>("Id", (o, v) => o.Id = v, o => o.Id);
            map.Register<GameComponent, bool>("Visible", (o, v) => o.Visible = v, o => o.Visible, true);
            map.Register<GameComponent, int>("DrawOrder", (o, v) => o.DrawOrder = v, o => o._drawOrder, 0);
            map.Register<GameComponent, bool>("Active", (o, v) => o.Active = v, o => o.Active, true);
            // The Hidden setter writes both Visible and Active, so when Hidden and either of those
            // are applied through the map, whichever is applied last decides the result.
            map.Register<GameComponent, bool>("Hidden", (o, v) => o.Hidden = v, o => o.Hidden, false);
            map.Register<GameComponent, IDictionary<string, object>>("Tags", (o, v) => o.Tags = v, o => o.Tags, null);

            return map;
        }

        /// <summary>
        /// The base class registers no methods and returns the map unchanged so derived
        /// registrations can build on it.
        /// </summary>
        protected static MethodMap RegisterMethods(MethodMap map)
        {
            return map;
        }

        /// <summary>
        /// No components are registered here, so GetComponent on a plain GameComponent returns
        /// default.
        /// </summary>
        protected static ComponentMap RegisterComponents(ComponentMap map)
        {
            return map;
        }
        // End reflection
        
        public GameComponent(Game game)
        {
            this.Game = game;
        }

        /// <summary>
        /// Steps run in order: finalization is suppressed, OnDeinitialize runs through Deinitialize
        /// while owned objects still exist, Dispose(true) releases them, and only then is the
        /// Disposed bit set. If any step throws, IsDisposed stays false. A second call logs a
        /// warning instead of throwing.
        /// </summary>
        public void Dispose()
        {
            if (!this.IsDisposed)
            {
                GC.SuppressFinalize(this);
                Deinitialize();
                Dispose(true);
                _states |= GameComponentState.Disposed;
            }
            else
            {
                Evtero.Dev.Log.Warning("Double dispose object of type {0}", GetType());
            }
        }
        
        public bool IsDisposed => (_states & GameComponentState.Disposed) != 0;
        
        /// <summary>
        /// With DEBUG undefined the compiler removes every call to this method, so release builds
        /// do not check.
        /// </summary>
        [Conditional("DEBUG")]
        public void ConditionalDebugVerifyIsDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the component map has no
        /// holder registered for T.
        /// </summary>
        public T GetComponent<T>()
        {
            T value = default;
            var holder = GetComponentMap().GetComponentHolder<T>();
            if (holder != null)
            {
                value = holder.Get(this);
            }
            return value;
        }

        public IGraphicsDevice GraphicsDevice => this.Game.GraphicsDevice;
        public IAudioDevice AudioDevice => this.Game.AudioDevice;
        public RenderSupport RenderSupport => this.Game.RenderSupport;
        public AudioSupport AudioSupport => this.Game.AudioSupport;

        public T Tag<T>(string key)
        {
            T value = default;
            // A null Tags dictionary or a missing key yields default(T); a stored value of a
            // different type makes the cast throw InvalidCastException.
            if (Tags != null && Tags.TryGetValue(key, out var o))
            {
                value = (T) o;
            }

            return value;
        }

        public bool IsInitialized => (_states & GameComponentState.Initialized) != 0;
        public bool IsBeginInitialize => (_states & GameComponentState.BeginInitialize) != 0;
        
        /// <summary>
        /// Both flags are set before OnInitialize runs, so a reentrant Initialize call from inside
        /// it returns at once. If OnInitialize throws, the flags remain set.
        /// </summary>
        public void Initialize()
        {
            if (!IsInitialized)
            {
                if (!IsBeginInitialize)
                {
                    _states |= (GameComponentState.Initialized | GameComponentState.BeginInitialize);
                    OnInitialize();
                }
            }
        }

        /// <summary>
        /// Only BeginInitialize is set before the await, so other Initialize or InitializeAsync
        /// calls during the await do nothing, and IsInitialized becomes true only after
        /// OnInitializeAsync completes.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (!IsInitialized)
            {
                if (!IsBeginInitialize)
                {
                    _states |= GameComponentState.BeginInitialize;
                    await OnInitializeAsync();
                    _states |= GameComponentState.Initialized;
                }
            }
        }

        /// <summary>
        /// Acts only when Initialized is set, and clears both flags afterwards so a later
        /// Initialize runs OnInitialize again.
        /// </summary>
        public void Deinitialize()
        {
            if (IsInitialized)
            {
                OnDeinitialize();
                _states &= ~(GameComponentState.Initialized | GameComponentState.BeginInitialize);
            }
        }

        public void ReInitialize()
        {
            Deinitialize();
            Initialize();
        }

        /// <summary>
        /// Deinitialize finishes synchronously before the returned task begins initialization.
        /// </summary>
        public Task ReInitializeAsync()
        {
            Deinitialize();
            return InitializeAsync();
        }

        /// <summary>
        /// Throws whenever the InUpdateRenderLoop bit is set, which SetInUpdateRenderLoop controls.
        /// </summary>
        public void VerifyInGame()
        {
            if (InUpdateRenderLoop)
            {
                throw new InvalidOperationException("Operation cannot be complete when component in Game");
            }
        }
        
        [Conditional("DEBUG")]
        public void ConditionalDebugVerifyInGame()
        {
            VerifyInGame();
        }

        /// <summary>
        /// The thread check only matters while the component is in the update/render loop; outside
        /// it every caller passes, though Game.CheckAccess is still evaluated.
        /// </summary>
        public bool CheckAccess()
        {
            bool accessResult = this.Game.CheckAccess();
            return InUpdateRenderLoop ? accessResult : true;
        }

        public void VerifyAccess()
        {
            if (!CheckAccess())
            {
                throw new InvalidOperationException("access from non game thread to component which already in Game");
            }
        }

        [Conditional("DEBUG")]
        public void ConditionalDebugVerifyAccess()
        {
            VerifyAccess();
        }

        public void VerifyInitialize()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Component not initialized");
            }
        }
        
        [Conditional("DEBUG")]
        public void ConditionalDebugVerifyInitialize()
        {
            VerifyInitialize();
        }

        protected virtual void OnInitialize()
        {
        }
        
        protected virtual Task OnInitializeAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual void OnDeinitialize()
        {
        }

        /// <summary>
        /// Registers disposable for disposal with this component and returns it for chaining.
        /// </summary>
        public T AddOwnership<T>(T disposable) where T : IDisposable
        {
            // Ownership is recorded in the Game's DisposeCollector under this component;
            // Dispose(true) later passes this component to DisposeAndRemove.
            return Game.DisposeCollector.Add(this, disposable);
        }
        
        public T RemoveOwnership<T>(T disposable) where T : IDisposable
        {
            return Game.DisposeCollector.Remove(this, disposable);
        }

        /// <summary>
        /// Overrides should call the base so objects registered through AddOwnership are released;
        /// with disposing false nothing happens here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Game.DisposeCollector.DisposeAndRemove(this);
            }
        }

        /// <summary>
        /// Asks the Game's component set, which is separate from the InUpdateRenderLoop flag.
        /// </summary>
        public bool InGame() => Game.HasComponent(this);

        public bool InUpdateRenderLoop => (_states & GameComponentState.InUpdateRenderLoop) != 0;

        /// <summary>
        /// Reads, modifies and writes back the whole bit set, so a change to another flag made
        /// concurrently between the read and the write is overwritten.
        /// </summary>
        public virtual void SetInUpdateRenderLoop(bool inLoop)
        {
            uint localState = _states;
            if (inLoop)
            {
                localState |= GameComponentState.InUpdateRenderLoop;
            }
            else
            {
                localState &= ~GameComponentState.InUpdateRenderLoop;
            }
            // Change is not atomic!
            _states = localState;
        }

        /// <summary>
        /// True only when both Visible and Active are false. Setting it writes Visible first, then
        /// Active, each raising its own event if its bit flips; for example, with Visible false and
        /// Active true, Hidden = false raises only VisibleChanged.
        /// </summary>
        public virtual bool Hidden 
        {
            get
            {
                return !Visible && !Active;
            }
            set
            {
                Visible = !value;
                Active = !value;
            }
        }

        public virtual void Update(GameTime time)
        {
        }

        public event Action<GameComponent> ActiveChanged;
        public bool Active
        {
            get
            {
                return (_states & GameComponentState.Active) != 0;
            }
            set
            {
                uint localState = _states;
                if (value)
                {
                    localState |= GameComponentState.Active;
                }
                else
                {
                    localState &= ~GameComponentState.Active;
                }

                // Comparing the new bit set with the old one makes assigning the current value a
                // no-op with no event.
                if (_states != localState)
                {
                    _states = localState;
                    OnActiveChanged();
                }
            }
        }

        /// <summary>
        /// Derived classes can override to react to the change; the base only invokes ActiveChanged
        /// with this component.
        /// </summary>
        protected virtual void OnActiveChanged()
        {
            if (ActiveChanged != null)
            {
                ActiveChanged(this);
            }
        }

        public event Action<GameComponent> DrawOrderChanged;
        public event Action<GameComponent> VisibleChanged;

        public virtual void Draw(RenderContext renderContext)
        {
        }

        public bool Visible
        {
            get
            {
                return (_states & GameComponentState.Visible) != 0;
            }
            set
            {
                uint localState = _states;
                if (value)
                {
                    localState |= GameComponentState.Visible;
                }
                else
                {
                    localState &= ~GameComponentState.Visible;
                }

                if (_states != localState)
                {
                    _states = localState;
                    OnVisibleChanged();
                }
            }
        }

        /// <summary>
        /// Derived classes can override to react; the base only invokes VisibleChanged with this
        /// component.
        /// </summary>
        protected virtual void OnVisibleChanged()
        {
            if (VisibleChanged != null)
            {
                VisibleChanged(this);
            }
        }

        public int DrawOrder 
        {
            get
            {
                return _drawOrder;
            }
            set
            {
                // DrawOrderChanged fires only when the value differs; GameComponentComparer sorts
                // by this value.
                if (_drawOrder != value)
                {
                    _drawOrder = value;
                    if (DrawOrderChanged != null)
                    {
                        DrawOrderChanged(this);
                    }
                }
            }
        }
        
        public bool IsInterruptBatch => (_states & GameComponentState.InterruptBatch) != 0;

        /// <summary>
        /// Shifts _states right by InterruptBatchShift to recover the packed reason. Only
        /// EndBatchMeasurement writes those bits, so without PROFILE the value is always (int)0
        /// cast to the enum.
        /// </summary>
        public InterruptBatchReason InterruptBatchReason
        {
            get => (InterruptBatchReason) (int) (_states >> InterruptBatchShift);
        }
        
        /// <summary>
        /// Exists only when PROFILE is defined; stores the frame's draw call count before the
        /// component draws so EndBatchMeasurement can compare.
        /// </summary>
        [Conditional("PROFILE")]
        protected void BeginBatchMeasurement(IDeviceContext context, ref int drawCalls)
        {
            drawCalls = context.FrameStatistic.DrawCallsCount;
        }

        [Conditional("PROFILE")]
        protected void EndBatchMeasurement(IDeviceContext context, ref int drawCalls, BatchStateManager manager)
        {
            // Draw calls rising since BeginBatchMeasurement mean the batch was flushed during this
            // component's drawing; for example, 10 before and 12 after sets the flag. Otherwise
            // the flag and reason bits are cleared.
            if (context.FrameStatistic.DrawCallsCount > drawCalls)
            {
                _states |= GameComponentState.InterruptBatch;
                // Clears the 16 reason bits before writing so a previous reason cannot mix with
                // the new one.
                _states &= ~(0xFFFFu << InterruptBatchShift);

                // The current render buffer's reason takes priority; the manager's own reason is
                // used only when the buffer reports None.
                if (manager.CurrentRenderBuffer.InterruptBatchReason != InterruptBatchReason.None)
                {
                    // Bits are ORed in after the old reason bits were cleared above.
                    _states |= ((uint)manager.CurrentRenderBuffer.InterruptBatchReason) << InterruptBatchShift;
                }
                else
                {
                    _states |= ((uint) manager.InterruptBatchReason) << InterruptBatchShift;
                }
            }
            else
            {
                _states &= ~GameComponentState.InterruptBatch;
                _states &= ~(0xFFFFu << InterruptBatchShift);
            }
        }

    }

    /// <summary>
    /// Sorts ascending by DrawOrder; equal orders compare as 0, so their relative order is left to
    /// the sort algorithm.
    /// </summary>
    internal class GameComponentComparer<T> : IComparer<T> where T : GameComponent
    {
        public int Compare(T x, T y)
        {
            // CompareTo avoids overflow for draw orders of opposite sign and extreme magnitude.
            return x.DrawOrder.CompareTo(y.DrawOrder);
        }
    }
}
