/*
 * Data model marking a chat message as one the user sent.
 */
namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    public class VipBoxMessageUserItemModel : VipBoxMessageBaseItemModel
    {
    }
}
