/*
 * Reuses Slot135Builder unchanged except that the constructor switches its graphics params to
 * scene version V2.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot165Builder : Slot135Builder
    {
        public Slot165Builder()
        {
            ((DefaultGraphicsSlotParams)_params).SceneVersion = SceneVersion.V2;
        }
    }
}
