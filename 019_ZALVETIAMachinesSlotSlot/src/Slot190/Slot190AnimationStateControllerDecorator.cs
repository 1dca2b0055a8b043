/*
 * Decorates the lock-it-link rect animation controller for Slot190 by overriding only the win
 * sound. Initialize runs the base setup and then looks up the small win sound in the sound scene
 * by id. GetWinSound uses that sound for a stack exactly one cell wide and one cell high, and
 * defers to the base class for every other size. Initialize must run before GetWinSound, or the
 * small sound is still null.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot190
{
    using ReelsEngine.V2ToV3Migration;

    using Evtero;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Scene.V3;

    using System.Collections.Generic;

    using ZALVETIA.Machines.Slot.Actions.Sounds;
    using ZALVETIA.Machines.Slot.Components.CommonInterfaces;
    using ZALVETIA.Machines.Slot.Components.LockItLink;
    using ZALVETIA.Machines.Slot.Components.LockItLink.Config;
    using ZALVETIA.Machines.Slot.Components.LockItLink.Rect;
    using ZALVETIA.Machines.Slot.Components.ReelsEffects;

    using Size = Evtero.Size;

    internal class Slot190AnimationStateControllerDecorator : RectAnimationStateControllerDecorator
    {
        private readonly string m_WinSoundSmallName;
        private AbstractNode m_WinSoundSmall;

        public Slot190AnimationStateControllerDecorator(RectBoundleResourceManagerComponent resourceManager, IRectStackItemAnimationControllerFactory controllerFactory,
            IStateController<RectLockItLinkStackItem> stateController, IEqualityComparer<RectLockItLinkStackItem> comparer, IReelsEffect winEffect,
            IRectLockItLinkConfig config, string winSoundSmallName = "lockitlink_win_small")
            : base(resourceManager, controllerFactory, stateController, comparer,
                winEffect,
                config)
        {
            m_WinSoundSmallName = winSoundSmallName;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Base setup runs before this class adds its own sound lookup.
            m_WinSoundSmall = MachineEnvironment.SoundsScene.FindById<AbstractNode>(m_WinSoundSmallName);
        }

        protected override AbstractIntervalAction GetWinSound(IRectStackItemAnimationController controller)
        {
            Size size = controller.Stack.Bounds.Size;


            // A stack with any dimension other than 1 falls back: a 1×2 or 2×2 stack gets the base
            // sound, and only a 1×1 stack gets the small one.
            if (size.Height != 1 || size.Width != 1)
            {
                return base.GetWinSound(controller);
            }


            return new PlaySoundAction(m_WinSoundSmall.ToSoundWrapper());
        }
    }
}
