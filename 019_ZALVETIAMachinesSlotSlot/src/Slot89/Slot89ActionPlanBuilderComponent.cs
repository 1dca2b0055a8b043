/*
 * Registers the Slot89 action-plan builder with the machine environment. ProcessEnvironment builds
 * it from the environment's reel engine, line model, renderer, animation name and activators, plus
 * the footer component given to the constructor, and stores it as the environment's
 * AbstractActionPlanBuilder.
 */
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot89
{
  class Slot89ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
  {
    FooterComponent _footerComponent;

    public Slot89ActionPlanBuilderComponent(FooterComponent footerComponent)
      : base()
    {
      _footerComponent = footerComponent;
    }

    public override void ProcessEnvironment()
    {
      var actionPlanBuilder = CreateActionPlanBuilder(MachineEnvironment);
      MachineEnvironment.AbstractActionPlanBuilder = actionPlanBuilder;
    }

    /// <summary>
    /// Creates a JekyllsJackpotFastCashLineAnimator from the same environment values and hands it
    /// to the builder. The parameter shares its name with the MachineEnvironment member, and
    /// ProcessEnvironment passes that member, so both are one environment. Wild icons and the wild
    /// enumerator come from _graphicsSlotParams.
    /// </summary>
    private AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment MachineEnvironment)
    {
      var fastCashLineAnimator = new ZALVETIA.Machines.Slot.Slot.Slot77.JekyllsJackpotFastCashLineAnimator(
          MachineEnvironment.ReelEngine, MachineEnvironment.LineModel, MachineEnvironment.AnimationName, MachineEnvironment.LineRenderObject);
      return new Slot89ActionPlanBuilder(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel,
          MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
          MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
          MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator,
          fastCashLineAnimator, _footerComponent);
    }
  }
}
