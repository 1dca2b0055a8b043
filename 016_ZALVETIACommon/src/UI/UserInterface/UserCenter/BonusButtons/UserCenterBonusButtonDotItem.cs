/*
 * Drives one page-indicator dot by sending named events ("off", "on", "show", "hide") to the state
 * machine of the scene's "dotStates" node. InitializeComponents looks that node up, so it must run
 * before any DotStates_ method or any set of Shown. Shown sends show or hide only when its value
 * really changes.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
  [NotUniquePerMoment(3)]
  [SceneResource("UserCenter/BottomPanel/dot.object")]
  public class UserCenterBonusButtonDotItem : LayoutElementUiControl
  {
    public static class States
    {
      public const string Off = "off";

      public const string On = "on";

      public const string Show = "show";

      public const string Hide = "hide";
    }
    public int Index { get; set; }
    
    private bool _shown;
    protected ControlNode _dotStates;
      
    public bool Shown
    {
      get { return _shown; }
      set
      {
        // Repeated sets are skipped so the show or hide event is not sent again. Because _shown
        // starts as false, setting Shown to false on a fresh dot sends nothing.
        if (_shown == value)
        {
          return;
        }

        if (value)
        {
          DotStates_Show();
        }
        else
        {
          DotStates_Hide();
        }

        _shown = value;
      }
    }

    public UserCenterBonusButtonDotItem(BoundsLayoutElementNode rootNode) : base(rootNode)
    {
    }

    public void DotStates_Off()
    {
      _dotStates.StateMachine.SendEvent(States.Off);
    }

    public void DotStates_On()
    {
      _dotStates.StateMachine.SendEvent(States.On);
    }

    public void DotStates_Show()
    {
      _dotStates.StateMachine.SendEvent(States.Show);
    }

    public void DotStates_Hide()
    {
      _dotStates.StateMachine.SendEvent(States.Hide);
    }

    protected override void InitializeComponents()
    {
      _dotStates = _sceneObject.FindById<ControlNode>("dotStates");

      base.InitializeComponents();
    }
  }
}
