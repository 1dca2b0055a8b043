/*
 * Declares a chat screen with a Unit result that can be passed to IViewContext's V3 show methods;
 * messages are added and updated by string id.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    public interface IVipBoxScreen : IContentViewWithResult<Evtero.Unit>
    {
        event Action<string> SendMessageBtnClicked;
        void SetManager(string name, string photoUrl, string status);
		Task AddChatMessageAsync(string id, string text, VipBoxMessageType messageType);
        void UpdateMessage(string oldId, string newId, string text, bool notDelivered);
    }
}
