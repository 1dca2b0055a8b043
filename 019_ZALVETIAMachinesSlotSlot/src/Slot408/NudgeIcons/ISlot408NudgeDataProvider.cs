using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot408.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.NudgeIcons
{
    /// <summary>The nudges of the spin shown.</summary>
    public interface ISlot408NudgeDataProvider
    {
        /// <summary>The reels whose wild nudges over the whole reel.</summary>
        List<int> GetMysteryReels();
    }

    /// <summary>
    /// The spin's answer's nudges: each reel that shows the machine's wild on any of its rows (none before a spin is
    /// answered).
    /// </summary>
    public class Slot408NudgeDataProvider : ISlot408NudgeDataProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slot408IconsConfig _iconsConfig;

        public Slot408NudgeDataProvider(IResponseProvider<SpinResponse> responseProvider, Slot408IconsConfig iconsConfig)
        {
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
        }

        public List<int> GetMysteryReels()
        {
            var viewReels = _responseProvider.Current?.ViewReels;
            if (viewReels == null)
                return new List<int>();

            return Enumerable.Range(0, viewReels.Count).Where(reel => viewReels[reel].Any(_iconsConfig.WildIcons.Contains)).ToList();
        }
    }
}
