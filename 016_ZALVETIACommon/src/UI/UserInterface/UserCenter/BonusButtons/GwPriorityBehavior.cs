/*
 * Picks which bonus button is selected first: the first GoddessWheelLobbyButtonUiControl in the
 * list wins. The switcher methods are empty, so this class never raises Elapsed and the buttons
 * stay put.
 */
using System;
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
  public class GwPriorityBehavior : IUserCenterBonusButtonsBehavior
  {
    public event Action Elapsed; 
    
    public int GetDefaultButtonIndex(IList<UserCenterBonusButtonItem> buttons)
    {
      for (var i = 0; i < buttons.Count; i++)
      {
        if (buttons[i] is GoddessWheelLobbyButtonUiControl)
        {
          return i;
        }
      }

      // Reached on an empty list or when no such button exists, and 0 is returned in both cases.
      return 0;
    }
    
    public void InitButtonSwitcher(IFramePulse framePulse)
    {
      
    }

    public void ResetButtonSwitcher()
    {
      
    }

    public void Dispose()
    {
      
    }
  }
}
