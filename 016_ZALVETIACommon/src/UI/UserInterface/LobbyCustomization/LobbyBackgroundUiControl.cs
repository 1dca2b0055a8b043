/*
 * Holds the lobby background scene object named in the SceneResource attribute and moves its state
 * machine by sending one of four fixed event names from States. The BackgroundStates_ methods rely
 * on InitializeComponents having filled _backgroundStates; before that the field is null.
 */
namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization {
  using Evtero;
  using Evtero.Fsm;
  using Evtero.Scene.V3;
  using Slots.Common.Scene.Resources;
  using Slots.Common.Screen;

  [SceneResource("LobbyCustomization/Background/background.object")]
  public class LobbyBackgroundUiControl : UiControl {
    protected ControlNode _backgroundStates;
    protected ContainerNode _bgStates;

    public LobbyBackgroundUiControl(AbstractNode rootNode) : base(rootNode) { }

    public void BackgroundStates_Intro() => _backgroundStates.StateMachine.SendEvent(States.Intro);

    public void BackgroundStates_Static() => _backgroundStates.StateMachine.SendEvent(States.Static);

    public void BackgroundStates_Outro() => _backgroundStates.StateMachine.SendEvent(States.Outro);

    public void BackgroundStates_Empty() => _backgroundStates.StateMachine.SendEvent(States.Empty);

    protected override void InitializeComponents() {
            _backgroundStates = _sceneObject.FindById<ControlNode>("backgroundStates");
            // This lookup runs on _backgroundStates rather than on the scene root, so it must
            // follow the line that finds backgroundStates.
            _bgStates = _backgroundStates.FindById<ContainerNode>("bgStates");
      base.InitializeComponents();
    }

    public static class States {
      public const string Intro = "intro";
      public const string Static = "static";
      public const string Outro = "outro";
      public const string Empty = "empty";
    }
  }
}
