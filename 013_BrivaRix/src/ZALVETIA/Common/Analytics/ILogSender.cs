using System.Threading.Tasks;

namespace ZALVETIA.Common.Analytics
{
    /// <summary>
    /// Sends the application's logs away: whether it went through, and the id they were sent
    /// under (null when none was given).
    /// </summary>
    public interface ILogSender
    {
        Task<(bool isSuccess, string id)> SendLogsAsync();
    }
}
