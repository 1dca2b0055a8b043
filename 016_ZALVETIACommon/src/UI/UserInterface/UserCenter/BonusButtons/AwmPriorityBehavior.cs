/*
 * Picks which bonus button is selected first: the first AwmButtonUiControl in the list wins. The
 * switcher methods do nothing, so this class never raises Elapsed and the buttons do not rotate.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.UserInterface.AlwaysWinMachine;
using Evtero;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
  public class AwmPriorityBehavior : IUserCenterBonusButtonsBehavior
  {
    public event Action Elapsed; 
    
    public int GetDefaultButtonIndex(IList<UserCenterBonusButtonItem> buttons)
    {
      for (var i = 0; i < buttons.Count; i++)
      {
        if (buttons[i] is AwmButtonUiControl)
        {
          return i;
        }
      }

      // Reached on an empty list or when no Awm button exists, and 0 is returned in both cases.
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
