/*
 * Wire shape of an error: a code string and a message string.
 */
namespace Melretix.Missions.Dtos.Common
{
    internal class ServerErrorInfo
    {
        public string code;
        public string message;
    }
}
