/*
 * Creates the Cabaret Rouge action plan builder and installs it as the environment's builder. It
 * then drives the builder's flags from respin messages: Start and End switch IsRespins on and off,
 * and Skip sets IsSkip. ProcessEnvironment must run before any of these messages arrive, because
 * the handlers use the builder it creates.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    internal class CabaretRougeActionPlanBuilderComponent : BaseActionPlanBuilderComponent, IListener<CabaretRougeRespins.Start>, IListener<CabaretRougeRespins.End>, IListener<CabaretRougeRespins.Skip>
    {
        private CabaretRougeActionPlanBuilder _actionPlanBuilder;

        public override void ProcessEnvironment()
        {
            _actionPlanBuilder = new CabaretRougeActionPlanBuilder(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, MachineEnvironment.EventAggregator);
            MachineEnvironment.AbstractActionPlanBuilder = _actionPlanBuilder;
        }

        public override void Subscribe()
        {
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public void Handle(CabaretRougeRespins.Start message)
        {
            _actionPlanBuilder.IsRespins = true;
        }

        public void Handle(CabaretRougeRespins.End message)
        {
            _actionPlanBuilder.IsRespins = false;
        }

        public void Handle(CabaretRougeRespins.Skip message)
        {
            // A skip outside respins is ignored; the builder also clears IsSkip each time it
            // builds a respin line sequence.
            if (_actionPlanBuilder.IsRespins)
            {
                _actionPlanBuilder.IsSkip = true;
            }
        }
    }
}
