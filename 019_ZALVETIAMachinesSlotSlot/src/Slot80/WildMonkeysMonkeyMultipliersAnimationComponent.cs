/*
 * Runs the multiplier animation as a runner step. When the current response carries a multiplier
 * above 1, it holds the awaiter while the animation plays and then sends the response to
 * "RandomMultiplierPromoComponent". Load must run before Initialize, which uses the animation Load
 * creates.
 */
using System;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysMonkeyMultipliersAnimationComponent: SlotComponent, IRunnerComponent
    {
        private WildMonkeysMonkeyMultipliersAnimation _animation;
        private readonly FooterComponent _footerComponent;

        public WildMonkeysMonkeyMultipliersAnimationComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        public override void Load(LoadContext context)
        {
            _animation = new WildMonkeysMonkeyMultipliersAnimation(context, _footerComponent.Footer);
        }

        public override void Initialize()
        {
            _animation.Initialize();
            SetGameEnvironment(MachineEnvironment);
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // Multipliers of 1 or less end the step without touching the awaiter, so the runner
            // does not wait.
            if (CurrentResponse.RandomEventMultiplier <=1)
            {
                return;
            }
            // AddRef comes before the await and Release after the promo message, so the runner
            // stays held until both are done.
            awaiter.AddRef();
            await _animation.StartAnimation(CurrentResponse);

            RunMultiplierTrigger();
            awaiter.Release();
        }

        private void RunMultiplierTrigger()
        {
            CommunicationComponentsManager.SendMessage("RandomMultiplierPromoComponent",
                new PromoSlotComponentMessage(CurrentResponse));
        }

        public override void Dispose()
        {
            // The null-conditional call covers Dispose arriving before Load has created the
            // animation.
            _animation?.Dispose();
            base.Dispose();
        }
    }
}
