using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UserInterface.Factory
{
    /// <summary>
    /// Builds the lobby's common popups, each shown modally by its caller.
    /// </summary>
    public interface IScreenFactory
    {
        Task<IContentViewWithResult<bool>> CustomerSupportPopup();

        Task<IContentViewWithResult<bool>> ClipboardSuccessPopup();

        Task<IGenericPopup> GetGenericPopup();
    }

    /// <summary>
    /// A popup whose title, text lines and buttons are set by its caller.
    /// </summary>
    public interface IGenericPopup : IContentViewWithResult<bool>
    {
        IGenericPopup WithTitle(string title);

        IGenericPopup WithText(params string[] lines);

        IGenericPopup WithButtons(params string[] buttons);
    }
}
