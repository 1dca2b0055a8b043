using System.Threading.Tasks;

namespace ZALVETIA.Common.Model.CustomerSupport
{
    /// <summary>
    /// Opens the customer support (its page or form) for the user.
    /// </summary>
    public interface ICustomerSupportManager
    {
        void OpenCustomerSupport();
    }

    /// <summary>
    /// Sends the application's logs to the customer support, telling the user in a popup how it went.
    /// </summary>
    public interface ILogSenderWithPopup
    {
        Task SendLogsAsync();
    }
}
