/*
 * The project's own search scope; AllDirectories is 0, so it is the default value.
 */
namespace Evtero.Storage
{
    public enum SearchOption
    {
        AllDirectories,
        CurrentDirectory
    }
}
