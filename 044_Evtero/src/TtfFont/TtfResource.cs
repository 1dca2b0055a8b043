/*
 * A disposable font resource base whose subclasses create ITtfFont instances on demand.
 */
using Evtero.Utils;

namespace Evtero.TtfFont
{
    public abstract class TtfResource : DisposableResource
    {
        public abstract ITtfFont CreateTtfFont();
    }
}
