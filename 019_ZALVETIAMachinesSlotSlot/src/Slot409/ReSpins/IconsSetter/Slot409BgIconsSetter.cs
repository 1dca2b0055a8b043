/*
 * Fills reel cells with random icon ids by writing the drawable-index component of each stopped
 * entity. Each method looks up the component index on its engine, then walks reels and lines. Each
 * id is drawn independently with RandomUtils.RandomElement from a config list, so neighbouring
 * cells may repeat. The regular grid comes from engine 0 of the multi-engine and the giant icons
 * from engine 3.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Ext;
using Evtero.Ext.Utils;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter
{
    internal class Slot409BgIconsSetter
    {
        private readonly Slot409IconsConfig _iconsConfig;
        private readonly IMultiReelEngine _multiReelEngine;

        public Slot409BgIconsSetter(Slot409IconsConfig iconsConfig, IMultiReelEngine multiReelEngine)
        {
            _iconsConfig = iconsConfig;
            _multiReelEngine = multiReelEngine;
        }

        public void SetRandomIconsForBg()
        {
            ReelEngine engine = _multiReelEngine.ReelEngines[0];
            // The component index is looked up once per call and reused for every cell written in
            // the loops below.
            Evtero.Entities.Index index = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            
            for (int reel = 0; reel < engine.InternalConfig.ReelCount; reel++)
            {
                // The grid's rows: the engine's extra strip line has no cell below them until a spin has stopped it.
                for (int line = 0; line < engine.ReelConfig.LineCount; line++)
                {
                    int iconId = RandomUtils.RandomElement(_iconsConfig.RegularIcons);
                    engine.GetStopedEntity(reel, line).Set(index, iconId);
                }
            }
        }
        
        public void SetRandomBgIconsForZeroLine()
        {
            ReelEngine engine = _multiReelEngine.ReelEngines[0];
            Evtero.Entities.Index index = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            
            for (int reel = 0; reel < engine.InternalConfig.ReelCount; reel++)
            {
                int iconId = RandomUtils.RandomElement(_iconsConfig.RegularIcons);
                engine.GetStopedEntity(reel, 0).Set(index, iconId);
            }
        }

        /// <summary>
        /// Works on engine 3 and draws from the big-icon id list, not the regular one; its line
        /// count comes from InternalConfig, whereas SetRandomIconsForBg reads ReelConfig.
        /// </summary>
        public void SetRandomGiantIcons()
        {
            ReelEngine engine = _multiReelEngine.ReelEngines[3];
            Evtero.Entities.Index index = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            
            for (int reel = 0; reel < engine.InternalConfig.ReelCount; reel++)
            {
                for (int line = 0; line < engine.InternalConfig.LineCount; line++)
                {
                    int iconId = RandomUtils.RandomElement(_iconsConfig.RegularBigIconsIds);
                    engine.GetStopedEntity(reel, line).Set(index, iconId);
                }
            }
        }
    }
}
