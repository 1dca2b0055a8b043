using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Slot.Events.FooterEvents;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>
    /// A slot component that plays landings on one or more of the slot's reel engines, an animator each, made
    /// once the slot is initialized (plain landing animators unless a subclass makes its own); the spin's response and
    /// the stop button reach every animator.
    /// </summary>
    public class BaseLandingAnimationComponent : ListenerSlotComponent, ILandingAnimator, IListener<StopPressed>
    {
        private readonly List<BaseLandingAnimator> _animators = new List<BaseLandingAnimator>();
        private SpinResponse _current;

        public BaseLandingAnimationComponent(IEnumerable<int> engineIndices, bool playLandingAfterStopPressed, int[] iconsIds)
        {
            EngineIndices = engineIndices.ToList();
            PlayLandingAfterStopPressed = playLandingAfterStopPressed;
            IconsIds = iconsIds ?? new int[0];
        }

        protected IReadOnlyList<int> EngineIndices { get; }

        protected bool PlayLandingAfterStopPressed { get; }

        protected int[] IconsIds { get; }

        /// <summary>The icons of the spin about to stop, reel by reel.</summary>
        protected List<List<int>> ViewReels => _current?.ViewReels;

        public override void Initialize()
        {
            base.Initialize();
            _animators.AddRange(EngineIndices.Select(CreateAnimator));
        }

        public void ProcessResponse(SpinResponse current, SpinResponse previous)
        {
            _current = current;
            BaseLandingAnimator.ProcessResponse(current, previous, _animators);
        }

        public int GetDelayForReel(int engineIndex, int reelIndex)
        {
            return _animators.Sum(animator => animator.GetDelayForReel(engineIndex, reelIndex));
        }

        public void Handle(StopPressed message)
        {
            _animators.ForEach(animator => animator.StopPressed());
        }

        /// <summary>The animator of an engine.</summary>
        protected virtual BaseLandingAnimator CreateAnimator(int engineIndex)
        {
            return new BaseLandingAnimator(GetReelEngine(engineIndex), engineIndex, MachineEnvironment.GameInfo.gameSubTypeId,
                () => ViewReels, PlayLandingAfterStopPressed, IconsIds);
        }

        /// <summary>The reel engine of an engine's index: a multi-engine slot's engine of that index, else the slot's one.</summary>
        protected virtual ReelEngine GetReelEngine(int engineIndex)
        {
            var engines = (MachineEnvironment as ZALVETIA.Machines.Slot.MultiEngine.MultiEngineMachineEnvironment)?.MultiReelEngines?.ReelEngines;
            if (engines != null && engineIndex < engines.Count)
            {
                return engines[engineIndex];
            }

            if (engineIndex != 0)
            {
                throw new InvalidOperationException($"The slot has one reel engine; there is no engine {engineIndex}.");
            }

            return MachineEnvironment.ReelEngine;
        }

        public override void Deinitialize()
        {
            _animators.ForEach(animator => animator.Dispose());
            _animators.Clear();
            base.Deinitialize();
        }
    }

    /// <summary>Landings played by animators of type T, made with the arguments GetParameters gives.</summary>
    public class BaseLandingAnimationComponent<T> : BaseLandingAnimationComponent where T : BaseLandingAnimator
    {
        public BaseLandingAnimationComponent(int engineIndex, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(new[] { engineIndex }, playLandingAfterStopPressed, iconsIds)
        {
        }

        public BaseLandingAnimationComponent(IEnumerable<int> engineIndices, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(engineIndices, playLandingAfterStopPressed, iconsIds)
        {
        }

        protected override BaseLandingAnimator CreateAnimator(int engineIndex)
        {
            return (T)Activator.CreateInstance(typeof(T), GetParameters(GetReelEngine(engineIndex), engineIndex,
                MachineEnvironment.GameInfo.gameSubTypeId, () => ViewReels, MachineEnvironment.SoundsScene,
                MachineEnvironment.IconModel, PlayLandingAfterStopPressed, IconsIds));
        }

        /// <summary>T's constructor arguments, in its order: a base animator's.</summary>
        protected virtual object[] GetParameters(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, GameComponent soundsScene, IIconModel iconModel,
            bool playLandingAfterStopPressed, int[] iconsIds)
        {
            return new object[] { reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds };
        }
    }
}
