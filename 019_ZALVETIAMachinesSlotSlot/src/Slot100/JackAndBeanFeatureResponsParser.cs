/*
 * Turns the growing-icon feature of a spin result into lists of IconIndex objects. GetAllIcons
 * reads positions from the first feature with trigger type GROWING_ICON_FEATURE. The other two
 * methods split that list into respin-wild icons and all other icons. Each one raises
 * DrawableIndex by a per-reel amount. Every call builds fresh IconIndex objects, so changing them
 * does not affect earlier results.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot100
{
    class JackAndBeanFeatureResponsParser
    {
        private readonly JackAndBeanSlotParams _parameters;
        private readonly IReelsConfig _config;

        public JackAndBeanFeatureResponsParser(JackAndBeanSlotParams parameters, IReelsConfig config)
        {
            _parameters = parameters;
            _config = config;
        }

        public List<IconIndex> GetAllIcons(SpinResult result)
        {
            return result.features.First(x => x.TriggerType == "GROWING_ICON_FEATURE").Values.Cast<GrowingIconInfo>()
                         .Select(x => new IconIndex(x.iconPosition % _config.ReelCount, x.iconPosition / _config.ReelCount, x.iconId, true))
                         .ToList();
        }

        public List<IconIndex> GetNewIcons(SpinResult result)
        {
            var allIcons = GetAllIcons(result);

            var beanstalks = allIcons.Where(x => x.DrawableIndex == _parameters.RespinWildId)
                                     .ToList();
            
            foreach (IconIndex icon in beanstalks)
                icon.DrawableIndex += allIcons.Count(x => x.Reel == icon.Reel);
            return beanstalks;
        }
        
        public List<IconIndex> GetOldIcons(SpinResult result)
        {
            List<IconIndex> allIcons = GetAllIcons(result).Where(x => x.DrawableIndex != _parameters.RespinWildId).ToList();
            
            foreach (IGrouping<int, IconIndex> icons in allIcons.GroupBy(x => x.Reel))
            {
                var maxPosition = icons.Max(x => x.Line);
                foreach (IconIndex icon in icons)
                    icon.DrawableIndex += maxPosition - icon.Line;
            }

            return allIcons;
        }
    }
}
