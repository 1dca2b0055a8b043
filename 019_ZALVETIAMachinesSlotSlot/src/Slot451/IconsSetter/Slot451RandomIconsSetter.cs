/*
 * Fills the stopped reels of every engine that belongs to a given slot mode with icons drawn at
 * random from the regular icon list. The caller chooses the mode, and the icons are written
 * directly into each engine's drawable component.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.SlotMode;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.IconsSetter
{
    public class Slot451RandomIconsSetter
    {
        private readonly Slot451IconsConfig      _iconsConfig;
        
        private readonly DefaultModeEngineAggregationProvider _modeEngineAggregationProvider;
        
        
        public Slot451RandomIconsSetter(
            Slot451IconsConfig      iconsConfig,
            DefaultModeEngineAggregationProvider modeEngineAggregationProvider
        )
        {
            _iconsConfig      = iconsConfig;
            _modeEngineAggregationProvider = modeEngineAggregationProvider;
        }
        
        /// <summary>
        /// The mode number selects the engines through DefaultModeEngineAggregationProvider; a mode
        /// with no engines leaves everything unchanged.
        /// </summary>
        public void SetRandomIcons(int mode)
        {
            foreach (IReelEngine engine in _modeEngineAggregationProvider.ReelEngines(mode))
            {
                SetRandomIconsForEngine(engine);
            }
        }

        private void SetRandomIconsForEngine(IReelEngine engine)
        {
            // The component index is looked up once per engine and reused for every cell of that
            // engine.
            var drawableComponentIndex = engine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex);
            
            // Reel count comes from the internal config and line count from the reel config, so an
            // engine with 5 reels and 3 lines gets 15 independent random picks.
            for (int reel = 0; reel < engine.InternalConfig.ReelCount; reel++)
            {
                for (int line = 0; line < engine.ReelConfig.LineCount; line++)
                {
                    // Each cell gets its own pick, so the same icon can appear in several cells.
                    var randomIcon = _iconsConfig.RegularIcons.RandomElement();
                    var entity     = engine.GetStopedEntity(reel, line);
                    
                    entity.Set(drawableComponentIndex, randomIcon);
                }
            }
        }
    }
}
