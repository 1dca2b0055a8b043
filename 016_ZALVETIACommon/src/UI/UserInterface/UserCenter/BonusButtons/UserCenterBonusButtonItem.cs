/*
 * Base type for bonus buttons in the user center scroll list. It accepts any model through SetData
 * but ignores it.
 */
using Evtero.MVC;
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
  public class UserCenterBonusButtonItem : ScrollItemUiControl, IDataView<object>
  {
    public UserCenterBonusButtonItem(ContainerNode root) : base(root)
    {
       
    }

    public void SetData(object model)
    {
    }
  }
}
