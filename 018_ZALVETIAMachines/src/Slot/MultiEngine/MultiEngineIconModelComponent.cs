using System.Collections.Generic;
using System.Collections.ObjectModel;
using ReelsEngine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The icon models of a multi-engine slot, one an engine, over the slot's icons scene (the slot's own model made
    /// first); a machine makes an engine's own model where it differs.
    /// </summary>
    public class MultiEngineIconModelComponent : DefaultIconModelComponent, IMultiIconModel
    {
        protected IResourceNameConvention _resourceConvention;

        protected DefaultIconNameConvention _nameConvention;

        public IReadOnlyList<IIconModel> IconModels => (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiIconModels;

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            var environment = (MultiEngineMachineEnvironment)MachineEnvironment;
            var models = new List<IIconModel>(environment.EnginesCount);
            for (var i = 0; i < environment.EnginesCount; i++)
            {
                models.Add(CreateCurrentIconModel(i));
            }

            environment.MultiIconModels = new ReadOnlyCollection<IIconModel>(models);
        }

        protected override IIconModel CreateIconModel()
        {
            _resourceConvention = _slotParams.ResourceConvention;
            _nameConvention = new DefaultIconNameConvention(_resourceConvention.StaticIconNamePattern, _resourceConvention.AnimIconNamePattern);
            return base.CreateIconModel();
        }

        /// <summary>An engine's icon model: the slot's icons with the engine's long icons.</summary>
        protected virtual IIconModel CreateCurrentIconModel(int engineIndex)
        {
            var engineParams = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiSlotParams.Params[engineIndex];
            return new DefaultIconModel(_icons, _scene, _nameConvention, engineParams.LongIcons, _resourceConvention.AnimationName);
        }
    }
}
