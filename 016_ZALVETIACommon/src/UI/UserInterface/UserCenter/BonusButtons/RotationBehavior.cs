/*
 * Rotates bonus buttons on a timer. InitButtonSwitcher starts a looping GameTimer on the given
 * frame pulse and forwards each tick as this class's Elapsed event. ResetButtonSwitcher restarts
 * the count, and Dispose stops the timer. The default index is always 0.
 */
using System;
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
  public class RotationBehavior : IUserCenterBonusButtonsBehavior
  {
    private GameTimer _buttonsSwitcher;
    
    private const float ButtonsSwitchDelay = 4000f;
    
    public event Action Elapsed; 
    
    
    public int GetDefaultButtonIndex(IList<UserCenterBonusButtonItem> buttons)
    {
      return 0;
    }
    
    public void InitButtonSwitcher(IFramePulse framePulse)
    {
      // Stops any earlier timer so that calling InitButtonSwitcher again does not leave two timers
      // raising Elapsed.
      _buttonsSwitcher?.Stop();
      _buttonsSwitcher = new GameTimer(ButtonsSwitchDelay, framePulse, GameTimer.TimerMode.Loop);
      _buttonsSwitcher.Elapsed += () =>
      {
        Elapsed?.Invoke();
      };
      _buttonsSwitcher.Start();
    }

    public void ResetButtonSwitcher()
    {
      _buttonsSwitcher?.Reset();
    }

    public void Dispose()
    {
      _buttonsSwitcher?.Stop();
    }
  }
}
