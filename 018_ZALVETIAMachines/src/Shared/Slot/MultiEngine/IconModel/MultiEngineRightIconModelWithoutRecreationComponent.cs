using ReelsEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel
{
    /// <summary>
    /// The icon models of a multi-engine slot whose icons are named by their ids (RightIconModel): the slot's one model,
    /// which every engine shares (none made again an engine).
    /// </summary>
    public class MultiEngineRightIconModelWithoutRecreationComponent : IconModelComponentWithoutRecreation
    {
        protected override IIconModel CreateIconModel()
        {
            // The base loads the icons scene and sets the name convention.
            base.CreateIconModel();
            return new RightIconModel(_icons, _scene, _nameConvention, _resourceConvention.AnimationName);
        }
    }
}
