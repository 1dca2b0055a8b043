/*
 * Installs the Slot113 action plan builder into the machine environment. ProcessEnvironment
 * combines the environment's reel engine, line, animation, activator and response objects with the
 * graphics wild settings. It adds the Slot113 config and jackpot panel given to the constructor,
 * and the result replaces MachineEnvironment.AbstractActionPlanBuilder.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    internal class Slot113ActionPlanBuilderComponent : EnvironmentComponents.BaseActionPlanBuilderComponent
    {
        private readonly Slot113Config _slotConfig;
        private readonly Slot113JackpotPanelComponent _jackpotPanelComponent;
        
        public Slot113ActionPlanBuilderComponent(Slot113Config slotConfig, Slot113JackpotPanelComponent jackpotPanelComponent)
        {
            _slotConfig = slotConfig;
            _jackpotPanelComponent = jackpotPanelComponent;
        }

        public override void ProcessEnvironment()
        {
            // The jackpot panel is passed through so the builder can ask it which reels are
            // anticipated.
            MachineEnvironment.AbstractActionPlanBuilder = new Slot113ActionPlanBuilder(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject,
                MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator, _slotConfig, MachineEnvironment.ResponseWrapper, _jackpotPanelComponent);
        }
    }
}
