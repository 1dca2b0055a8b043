/*
 * Chat message kinds; User is 0, the default value.
 */
namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    public enum VipBoxMessageType
    {
        User,
        Manager,
        NotDelivered
    }
}
