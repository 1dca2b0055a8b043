/*
 * Serves bonus buttons as tutorial pages by index from the public Buttons list, which callers must
 * fill. The control factory argument is not used.
 */
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Scene.V3;
using Slots.Common.Scene;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
  public class UserCenterBonusButtonsFactory : ITutorialPageFactory
  {
    public readonly IList<UserCenterBonusButtonItem> Buttons = new List<UserCenterBonusButtonItem>();

    public UserCenterBonusButtonsFactory(IUiControlFactory uiControlFactory)
    {
    }

    public T GetPage<T>(int index) where T : ScrollItemUiControl
    {
      // Returns null when the button at that index is not a T. An out-of-range index throws.
      return Buttons[index] as T;
    }
  }
}
