using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Component;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Shared.Slot.Factory.Components
{
    /// <summary>The jackpots' components a machine's builder adds (its jackpot module registers their parts).</summary>
    public static class JackpotComponentsExtensions
    {
        /// <summary>The jackpot panel, shown as the game starts and after each spin.</summary>
        public static SlotBootstrapper AddDefaultJackpotComponents(this SlotBootstrapper bootstrapper) =>
            bootstrapper.AddComponent<JackpotPanelComponent>();

        /// <summary>The social jackpots' pools in their items.</summary>
        public static SlotBootstrapper AddCommonSocialJackpotComponents(this SlotBootstrapper bootstrapper) =>
            bootstrapper.AddComponent<SocialJackpotPanelComponent>();

        /// <summary>The social jackpot of that info's name: its item's anticipation ends with each spin.</summary>
        public static SlotBootstrapper AddSocialJackpotComponents(this SlotBootstrapper bootstrapper, string jackpotInfoName) =>
            bootstrapper.AddComponent<SocialJackpotComponent>(jackpotInfoName);
    }
}
