/*
 * Runs the reels and their icon entities. It starts, changes the speed of, stops and nudges whole
 * reels or single cells, and plays entity animations. It raises events as reels and entities
 * accelerate or stop. It also exposes the config, icon model, entity cache and icon renderers it
 * works with, and is advanced through Update with the game time.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    public interface IReelEngine : IEntityCacheProvider, IDisposable
    {
        /// <summary>
        /// Reel events pass a reel index; entity events pass the entity itself.
        /// </summary>
        event Action<int> ReelStoped;
        event Action SlotsStoped;
        event Action<int> ReelAccelerated;
        event Action SlotsAccelerated;
        event Action<Entity> EntityAccelerated;
        event Action<Entity> EntityStoped;
        event Action<Entity> AnimationStarted;
        event Action<Entity> AnimationStopped;
        event Action<int> ReelDirectionChange;
        event Action<ReelEngine> ActiveChanged;

        InternalReelsConfig InternalConfig { get; }
        IReelsIconsObject IconRenderObject { get; }
        IReelsIconsObject AnimationIconRenderObject { get; }
        IIconEnumerator IconEnumerator { get; }
        IReelsConfig ReelConfig { get; }
        IIconModel IconModel { get; }
        IEntityCache EntityCache { get; }
        Engine EntitiesEngine { get; }
        bool Active { get; set; }
        EntityComponentCollection EntityComponents { get; }
        IEntityFactory EntityFactory { get; } 

        /// <summary>
        /// Returns the concrete ReelEngine, the same type that ActiveChanged passes.
        /// </summary>
        ReelEngine Initialize();

        void Start(int reelIndex, Vector2D velocity, float time);
        void ChangeVelocity(int reelIndex, Vector2D velocity, float time);
        void Stop(int reelIndex, IEnumerable<int> winTapes);
        void StartEntity(int reel, int line, Vector2D velocity, float time);
        void StopEntity(int reel, int line, int winIndex);
        void SetVisible(Entity entity, bool isVisible);
        void StartAnimation(Entity entity, string animation, Action onAnimEnded = null);
        void StopAnimation(Entity entity, string animation);
        void StopAllAnimations();
        /// <summary>
        /// These lookups address a cell by reel index first, then line index.
        /// </summary>
        Entity GetStopedEntity(int reelIndex, int lineIndex);
        Entity GetForceStopedEntity(int reelIndex, int lineIndex);
        int GetStopedIconIndex(int reelIndex, int lineIndex);
        /// <summary>
        /// offset is unsigned, so a nudge count can't be negative.
        /// </summary>
        void NudgeReel(int reel, uint offset, IList<int> winTape, Vector2D velocity);
        void Update(GameTime time);
        void Dispose();
    }
}
