/*
 * Configures display parameters for this machine: four visible rows, icons 2, 20, 13 and 14 as
 * wild descriptors, and the V3 scene format. It also supplies a resource naming convention that
 * overrides the scatter popup scene path and the anticipator background container name.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    class Slot65GraphicsSlotParams : DefaultGraphicsSlotParams
    {
        public Slot65GraphicsSlotParams()
        {
            SlotRows = 4;
            WildIcons = new List<IconDescr>
            {
                new IconDescr(2, 1),
                new IconDescr(20, 1),
                new IconDescr(13, 1),
                new IconDescr(14, 1)
            };

            SceneVersion = (ContentSystem.Scenes.SceneVersion)SceneID.SlotV3;
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new Slot65ResourceNameConvention();
        }

        class Slot65ResourceNameConvention : DefaultResourceNameConvention
        {
            public override string ScatterSceneName => "slot/popups/scatter/scene.object";
            public override string AnticipatorsBgContainerTemplate => "anticipators_bg_0";
        }
    }
}
