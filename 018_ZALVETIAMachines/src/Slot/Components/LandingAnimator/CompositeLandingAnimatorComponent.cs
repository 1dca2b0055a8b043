/*
 * Lets several landing animators act as one: each spin's response goes to all of them, a reel's
 * delay adds theirs up, and those that are also slot components get every lifecycle call the
 * composite gets. Start-up calls reach the composite's base before its components, while teardown
 * calls reach the components first and the base last, so components come up after the composite
 * and go down before it.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>
    /// The slot's landing animators as one: the slot runs it as a component and it runs those of them that are
    /// components; a spin's response reaches each, and a reel's delay is the sum of theirs.
    /// </summary>
    public class CompositeLandingAnimatorComponent : SlotComponent, ILandingAnimator
    {
        /// <summary>
        /// All the animators, components or not; those that are not components get only
        /// ProcessResponse and GetDelayForReel from here.
        /// </summary>
        private readonly ILandingAnimator[] _landingAnimators;
        private readonly List<ISlotComponent> _components;

        public CompositeLandingAnimatorComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
            // The array must not be null, as OfType would throw; an animator listed twice gets
            // each call twice.
            _components = landingAnimators.OfType<ISlotComponent>().ToList();
        }

        public void ProcessResponse(SpinResponse current, SpinResponse previous)
        {
            BaseLandingAnimator.ProcessResponse(current, previous, _landingAnimators);
        }

        /// <summary>
        /// Delays add up rather than take the largest: two animators asking 300 on a reel give 600,
        /// while 300 and 0 give 300.
        /// </summary>
        public int GetDelayForReel(int engineIndex, int reelIndex)
        {
            return _landingAnimators.Sum(animator => animator.GetDelayForReel(engineIndex, reelIndex));
        }

        public override void SetGameEnvironment(MachineEnvironment environment)
        {
            base.SetGameEnvironment(environment);
            _components.ForEach(component => component.SetGameEnvironment(environment));
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _components.ForEach(component => component.Load(context));
        }

        protected override ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // The components set up their state machines when the composite's own is requested,
            // before the base's result is returned.
            _components.ForEach(component => component.InitializeStateMachine());
            return base.GetStateMachineInternal();
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _components.ForEach(component => component.OnGameSceneLoaded(scene));
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _components.ForEach(component => component.Subscribe());
        }

        public override void Initialize()
        {
            base.Initialize();
            _components.ForEach(component => component.Initialize());
        }

        public override void Unsubscribe()
        {
            _components.ForEach(component => component.Unsubscribe());
            base.Unsubscribe();
        }

        public override void Deinitialize()
        {
            _components.ForEach(component => component.Deinitialize());
            base.Deinitialize();
        }

        public override void Unload(LoadContext context)
        {
            _components.ForEach(component => component.Unload(context));
            base.Unload(context);
        }

        public override void Dispose()
        {
            _components.ForEach(component => component.Dispose());
            base.Dispose();
        }
    }
}
