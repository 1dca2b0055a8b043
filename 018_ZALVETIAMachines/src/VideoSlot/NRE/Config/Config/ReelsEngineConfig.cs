using System.Linq;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.VideoSlot.NRE.Config.Config
{
    /// <summary>
    /// A video slot's reels engine settings from its game config file: the reels' strips (staticConfig.reels, a
    /// strip of icons for each reel) and the stop effect. A game's file is loaded over a clone of the default one,
    /// so it keeps what it does not set.
    /// </summary>
    public class ReelsEngineConfig
    {
        public StaticConfig staticConfig = new StaticConfig();

        public StopConfig stopConfig;

        public void Load(JObject json)
        {
            var staticJson = json?["staticConfig"] as JObject;
            staticConfig.reels = JsonUtils.ReadArray(staticJson, "reels", staticConfig.reels);
            var stopJson = json?["stopConfig"] as JObject;
            stopConfig.stopDelay = JsonUtils.ReadFloat(stopJson, "stopDelay", stopConfig.stopDelay);
            stopConfig.bounceDuration = JsonUtils.ReadFloat(stopJson, "bounceDuration", stopConfig.bounceDuration);
        }

        public ReelsEngineConfig Clone()
        {
            return new ReelsEngineConfig
            {
                staticConfig = new StaticConfig { reels = staticConfig.reels?.Select(reel => reel?.ToArray()).ToArray() },
                stopConfig = stopConfig
            };
        }

        /// <summary>The reels' strips.</summary>
        public class StaticConfig
        {
            public int[][] reels;
        }
    }
}
