/*
 * Action button kinds, numbered from Default at 0 to Go at 4.
 */
namespace Evtero.Input
{
    public enum ActionButtonType
    {
        Default, Send, Search, Next, Go
    }
}
