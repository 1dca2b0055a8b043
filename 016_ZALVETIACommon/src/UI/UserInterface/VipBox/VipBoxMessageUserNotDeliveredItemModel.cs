/*
 * Data model marking a user chat message that was not delivered.
 */
namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    public class VipBoxMessageUserNotDeliveredItemModel : VipBoxMessageBaseItemModel
    {
    }
}
