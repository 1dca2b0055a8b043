/*
 * A delegate that builds a Game for the platform it is handed.
 */
namespace Evtero.Platform.Null
{
    public delegate Game GameCreator(IPlatform platform);
}
