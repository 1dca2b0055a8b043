using System.Collections.Generic;
using Slots.Common.FeatureChecker;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;

namespace ZALVETIA.Machines.Shared.Slot.SlotFeatures
{
    /// <summary>The server's features that the MAAS slots' parts depend on.</summary>
    public static class SlotFeaturesDependencyConstantsProvider
    {
        /// <summary>The feature that lets the player turn fast spins on.</summary>
        public static FeatureType FastSpinFeatureType => FeatureType.FastSpin;

        /// <summary>
        /// The social jackpots' names by tier: the name a machine's social jackpot's parts are registered under and
        /// its instance's name (invented values: no file gives them).
        /// </summary>
        public static IReadOnlyDictionary<NamedJackpot, JackpotDependencyConstantsProvider> JackpotDependencyConstantsProviders { get; } =
            new Dictionary<NamedJackpot, JackpotDependencyConstantsProvider>
            {
                [NamedJackpot.Social] = new JackpotDependencyConstantsProvider("SocialJackpot", "Social Jackpot"),
                [NamedJackpot.Minor] = new JackpotDependencyConstantsProvider("MinorSocialJackpot", "Minor Social Jackpot"),
                [NamedJackpot.Major] = new JackpotDependencyConstantsProvider("MajorSocialJackpot", "Major Social Jackpot"),
                [NamedJackpot.Grand] = new JackpotDependencyConstantsProvider("GrandSocialJackpot", "Grand Social Jackpot"),
                [NamedJackpot.Mega] = new JackpotDependencyConstantsProvider("MegaSocialJackpot", "Mega Social Jackpot"),
                [NamedJackpot.ULTIMATE] = new JackpotDependencyConstantsProvider("UltimateSocialJackpot", "Ultimate Social Jackpot"),
            };
    }

    /// <summary>A social jackpot's names: its parts' registration name and its instance's name.</summary>
    public class JackpotDependencyConstantsProvider
    {
        public JackpotDependencyConstantsProvider(string jackpotDependencyConstant, string jackpotInstanceId)
        {
            JackpotDependencyConstant = jackpotDependencyConstant;
            JackpotInstanceId = jackpotInstanceId;
        }

        public string JackpotDependencyConstant { get; }

        public string JackpotInstanceId { get; }
    }
}
