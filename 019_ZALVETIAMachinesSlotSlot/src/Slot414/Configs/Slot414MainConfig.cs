/*
 * Holds Slot414's settings as nine typed sections of one JSON object. Load fills each property
 * from its named key, each with a factory for a default section, and the private setters leave
 * Load the only writer; before it runs every section is null.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Configs
{
    /// <summary>
    /// The machine's configuration, one JSON object per section (the section names are invented, as the machine's
    /// sibling configs name theirs); a section left out is a default one.
    /// </summary>
    public class Slot414MainConfig : ICustomGameConfig
    {
        public Slot367IconsConfig Icons { get; private set; }

        public Slot367ParamsConfig ParamsConfig { get; private set; }

        public Slot367ProgressionConfig ProgressionConfig { get; private set; }

        public Slot414SwitcherConfig SwitcherConfig { get; private set; }

        public Slot414GeneralConfig GeneralConfig { get; private set; }

        public Slot414ExtendedConfig ExtendedConfig { get; private set; }

        public Slot414PrecogConfig PrecogConfig { get; private set; }

        public Slot414StickyConfig StickyConfig { get; private set; }

        /// <summary>The server's id of each jackpot.</summary>
        public JackpotTypeToIdMappingConfig JackpotConfig { get; private set; }

        /// <summary>
        /// Each call assigns all nine sections again, so loading a second object keeps nothing from
        /// the first.
        /// </summary>
        public void Load(JObject json)
        {
            // Icons, params and progression take Slot367's classes, so those sections follow that
            // machine's JSON shape.
            Icons = json.ReadObject("IconsConfig", () => new Slot367IconsConfig());
            ParamsConfig = json.ReadObject("ParamsConfig", () => new Slot367ParamsConfig());
            ProgressionConfig = json.ReadObject("ProgressionConfig", () => new Slot367ProgressionConfig());
            SwitcherConfig = json.ReadObject("SwitcherConfig", () => new Slot414SwitcherConfig());
            GeneralConfig = json.ReadObject("GeneralConfig", () => new Slot414GeneralConfig());
            ExtendedConfig = json.ReadObject("ExtendedConfig", () => new Slot414ExtendedConfig());
            PrecogConfig = json.ReadObject("PrecogConfig", () => new Slot414PrecogConfig());
            StickyConfig = json.ReadObject("StickyConfig", () => new Slot414StickyConfig());
            // The default jackpot section gets an empty type-to-id map instead of a null one, so
            // code reading TypeToIdMapping can look up or iterate it without a null check.
            JackpotConfig = json.ReadObject("JackpotConfig",
                () => new JackpotTypeToIdMappingConfig { TypeToIdMapping = new Dictionary<NamedJackpot, int>() });
        }
    }
}
