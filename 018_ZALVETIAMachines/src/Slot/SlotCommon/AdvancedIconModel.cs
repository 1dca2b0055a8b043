/*
 * Extends DefaultIconModel with extra animated icon objects, one for each cell of a SlotColumns by
 * SlotRows grid. Each cell wraps the scene component found under the name for icon 23 in a
 * ReferenceModelSceneObject. It adds that object under the icons component, collects its animation
 * actions, and stores it in animIcons under the cell index plus 122.
 */
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    public class AdvancedIconModel : DefaultIconModel
    {
        public AdvancedIconModel(
            GameComponent icons,
            GameComponent soundsScene,
            IIconNameConvention nameConvention,
            IGraphicsSlotParams slotParams) : base(icons, soundsScene, nameConvention, slotParams.LongIcons, new[] { slotParams.ResourceConvention.AnimationName })
        {
            var list = slotParams.ResourceConvention.AnimationName;
            for (int i = 0; i < slotParams.SlotColumns; i++)
            {
                for (int j = 0; j < slotParams.SlotRows; j++)
                {
                    // Column-major index: with 3 rows, column 1 and row 2 give 2 + 1*3 = 5, stored
                    // under key 127.
                    int index = j + (i * slotParams.SlotRows);
                    // The looked-up name depends on neither i nor j, so every cell searches for
                    // the same component.
                    var iconComponent = icons.FindById(nameConvention.GetName(23, false));
                    if (iconComponent != null)
                    {
                        var icon = new ReferenceModelSceneObject(iconComponent.Game);
                        icon.AddChild(iconComponent);
                        icons.AddChild(icon);
                        CollectActions(icon, list);
                        animIcons.Add(index + 122, icon);
                    }
                }
            }
        }
    }
}
