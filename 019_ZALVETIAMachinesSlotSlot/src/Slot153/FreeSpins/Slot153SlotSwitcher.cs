/*
 * Updates the free-spins darkening overlay and the coins-to-collect text above the slots. The text
 * is computed from the current progressive state and the progress step size. The overlay state is
 * picked from the first active game zone of the response, and reaching the end of progress forces
 * the last overlay state.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins;
using Evtero.Ext;
using GameComponentExtensions = Evtero.Ext.GameComponentExtensions;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins
{
  internal class Slot153SlotSwitcher : Slot119SlotSwitcher
  {
    private readonly int _progressStepSize;
    /// <summary>
    /// Resolved once in the constructor through dimmed_top_slot, then coins_collect, then txt, so
    /// all three objects must exist when the switcher is created.
    /// </summary>
    private readonly BitmapTextSceneObject _coinsCollectTest;

    public Slot153SlotSwitcher(SceneObject scene, MultiReelEngines multiReelEngines, Slot119ProgressiveStateHelper stateHelper, int progressStepSize) : base(scene, multiReelEngines, stateHelper)
    {
      _progressStepSize = progressStepSize;
      _coinsCollectTest = scene.FindById<SceneObject>("dimmed_top_slot").FindById<SceneObject>("coins_collect")
                        .FindById<BitmapTextSceneObject>("txt");
    }

    public override void SwitchDarkening(SpinResponse current)
    {
      // Does nothing without a response, without pending free spins or without active zones, so
      // both the text and the overlay keep their previous state.
      if(current == null || current.FreeSpins.Count == 0 || (current.ActiveGameZones == null || current.ActiveGameZones.Count == 0))
        return;

      var state = _stateHelper.GetProgressiveState(current);
      var txt = _coinsCollectTest.TextRenderer;
      txt.Text = Slot153Helper.GetCoinsToCollect(state, _progressStepSize).ToString();

      // Pickme1 and Pickme2 share show_1. FreeSpinCasinoMoney1 has no case of its own and falls to
      // show_4 along with every other unlisted zone.
      switch (current.ActiveGameZones[0])
      {
        case GameZones.Pickme1:
        case GameZones.Pickme2:
          _fsDarkening.PostStateMachineEvent("show_1");
          break;
        case GameZones.FreeSpinCasinoMoney2:
          _fsDarkening.PostStateMachineEvent("show_2");
          break;
        case GameZones.FreeSpinCasinoMoney3:
          _fsDarkening.PostStateMachineEvent("show_3");
          break;
        default:
          _fsDarkening.PostStateMachineEvent("show_4");
          break;
      }            
    }

    public override void OnEndOfProgressReached()
    {
      // Forces the same overlay state that unlisted zones get, whatever the current zone is.
      _fsDarkening.PostStateMachineEvent("show_4");
    }
  }
}
