/*
 * Gathers Slot311's config sections into one object: each property starts as an empty section, and
 * Load replaces all six from the JSON handed to it, one key per section.
 */
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.LandingIcons;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.Puzzle;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.ScatterIcons;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.StackedIcons;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Config
{
    /// <summary>Slot311's config, as its config module loads it for the slot and hands on its sections.</summary>
    public class Slot311Config : ICustomGameConfig
    {
        /// <summary>
        /// The initializers keep each section non-null for any reader that runs before Load.
        /// </summary>
        public Slot311StackedIconsConfig StackedIcons { get; set; } = new Slot311StackedIconsConfig();

        public Slot311ScatterIconsConfig ScatterIcons { get; set; } = new Slot311ScatterIconsConfig();

        public Slot311FakeReelsConfig FakeReels { get; set; } = new Slot311FakeReelsConfig();

        public Slot311PuzzleConfig Puzzle { get; set; } = new Slot311PuzzleConfig();

        public Slot311MiniGameConfig MiniGame { get; set; } = new Slot311MiniGameConfig();

        /// <summary>
        /// Slot311LandingIconsConfig implements ILandingIconsConfig, so this section can be handed
        /// on as that interface.
        /// </summary>
        public Slot311LandingIconsConfig LandingIcons { get; set; } = new Slot311LandingIconsConfig();

        public void Load(JObject json)
        {
            // Each key is the property's name through nameof, so "StackedIcons" here; renaming a
            // property changes the key it reads. The lambda builds a new default section that
            // ReadObject is given as its fallback.
            StackedIcons = json.ReadObject(nameof(StackedIcons), () => new Slot311StackedIconsConfig());
            ScatterIcons = json.ReadObject(nameof(ScatterIcons), () => new Slot311ScatterIconsConfig());
            FakeReels = json.ReadObject(nameof(FakeReels), () => new Slot311FakeReelsConfig());
            Puzzle = json.ReadObject(nameof(Puzzle), () => new Slot311PuzzleConfig());
            MiniGame = json.ReadObject(nameof(MiniGame), () => new Slot311MiniGameConfig());
            LandingIcons = json.ReadObject(nameof(LandingIcons), () => new Slot311LandingIconsConfig());
        }
    }
}
