/*
 * Nothing is cached: the Engine property reads MachineEnvironment.ReelEngine on every access, and
 * ReelEngineComponentBase.ProcessEnvironment fills that with the engine it has made and
 * initialized, so these members are meant for use after that step. The component implements two
 * reel engine interfaces with one set of members, so callers of either kind reach the same engine.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>
    /// Passes the slot's reel engine on as IReelEngine (018's and the core's). Every member forwards to the engine the environment holds at
    /// that moment (the events too: a handler is added to and removed from that engine).
    /// </summary>
    public class ReelEngineDecoratorComponent : SlotComponent, IReelEngine, ZALVETIA.Machines.Core.IReelEngine
    {
        /// <summary>The engine the environment holds now (the spin's start and stop builders drive it).</summary>
        public ReelEngine Engine => MachineEnvironment.ReelEngine;

        /// <summary>
        /// Each accessor reaches the engine held at the moment of the add or remove, so a handler
        /// must be removed while the same engine is held; if the environment holds another engine
        /// by then, the remove goes to the new engine and the handler stays on the old one.
        /// </summary>
        public event Action<int> ReelStoped { add => Engine.ReelStoped += value; remove => Engine.ReelStoped -= value; }
        public event Action SlotsStoped { add => Engine.SlotsStoped += value; remove => Engine.SlotsStoped -= value; }
        public event Action<int> ReelAccelerated { add => Engine.ReelAccelerated += value; remove => Engine.ReelAccelerated -= value; }
        public event Action SlotsAccelerated { add => Engine.SlotsAccelerated += value; remove => Engine.SlotsAccelerated -= value; }
        public event Action<Entity> EntityAccelerated { add => Engine.EntityAccelerated += value; remove => Engine.EntityAccelerated -= value; }
        public event Action<Entity> EntityStoped { add => Engine.EntityStoped += value; remove => Engine.EntityStoped -= value; }
        public event Action<Entity> AnimationStarted { add => Engine.AnimationStarted += value; remove => Engine.AnimationStarted -= value; }
        public event Action<Entity> AnimationStopped { add => Engine.AnimationStopped += value; remove => Engine.AnimationStopped -= value; }
        public event Action<int> ReelDirectionChange { add => Engine.ReelDirectionChange += value; remove => Engine.ReelDirectionChange -= value; }
        /// <summary>
        /// ActiveChanged passes the engine itself, so a handler gets the ReelEngine and not this
        /// decorator.
        /// </summary>
        public event Action<ReelEngine> ActiveChanged { add => Engine.ActiveChanged += value; remove => Engine.ActiveChanged -= value; }

        /// <summary>
        /// Each property returns what the currently held engine returns, not a value taken when
        /// this component was built.
        /// </summary>
        public InternalReelsConfig InternalConfig => Engine.InternalConfig;
        public IReelsIconsObject IconRenderObject => Engine.IconRenderObject;
        public IReelsIconsObject AnimationIconRenderObject => Engine.AnimationIconRenderObject;
        public IIconEnumerator IconEnumerator => Engine.IconEnumerator;
        public IReelsConfig ReelConfig => Engine.ReelConfig;
        public IIconModel IconModel => Engine.IconModel;
        public IEntityCache EntityCache => Engine.EntityCache;
        public Engine EntitiesEngine => Engine.EntitiesEngine;
        /// <summary>
        /// Setting Active writes through to the engine; nothing is stored here.
        /// </summary>
        public bool Active { get => Engine.Active; set => Engine.Active = value; }
        public EntityComponentCollection EntityComponents => Engine.EntityComponents;
        public IEntityFactory EntityFactory => Engine.EntityFactory;

        /// <summary>
        /// Calling this reaches an engine that ReelEngineComponentBase has already initialized
        /// before storing it in the environment.
        /// </summary>
        public ReelEngine Initialize() => Engine.Initialize();
        public void Start(int reelIndex, Vector2D velocity, float time) => Engine.Start(reelIndex, velocity, time);
        public void ChangeVelocity(int reelIndex, Vector2D velocity, float time) => Engine.ChangeVelocity(reelIndex, velocity, time);
        public void Stop(int reelIndex, IEnumerable<int> winTapes) => Engine.Stop(reelIndex, winTapes);
        public void StartEntity(int reel, int line, Vector2D velocity, float time) => Engine.StartEntity(reel, line, velocity, time);
        public void StopEntity(int reel, int line, int winIndex) => Engine.StopEntity(reel, line, winIndex);
        public void SetVisible(Entity entity, bool isVisible) => Engine.SetVisible(entity, isVisible);
        public void StartAnimation(Entity entity, string animation, Action onAnimEnded = null) => Engine.StartAnimation(entity, animation, onAnimEnded);
        public void StopAnimation(Entity entity, string animation) => Engine.StopAnimation(entity, animation);
        public void StopAllAnimations() => Engine.StopAllAnimations();
        /// <summary>
        /// GetStopedEntity, GetForceStopedEntity and GetStopedIconIndex all take a reel index and
        /// then a line index, in the engine's own argument order.
        /// </summary>
        public Entity GetStopedEntity(int reelIndex, int lineIndex) => Engine.GetStopedEntity(reelIndex, lineIndex);
        public Entity GetForceStopedEntity(int reelIndex, int lineIndex) => Engine.GetForceStopedEntity(reelIndex, lineIndex);
        public int GetStopedIconIndex(int reelIndex, int lineIndex) => Engine.GetStopedIconIndex(reelIndex, lineIndex);
        public void NudgeReel(int reel, uint offset, IList<int> winTape, Vector2D velocity) => Engine.NudgeReel(reel, offset, winTape, velocity);
        /// <summary>
        /// The slot's frame time goes straight to the engine; the decorator adds no update of its
        /// own.
        /// </summary>
        public void Update(GameTime time) => Engine.Update(time);

        /// <summary>The engine is the environment's: the decorator lets it be.</summary>
        public override void Dispose()
        {
        }
    }
}
