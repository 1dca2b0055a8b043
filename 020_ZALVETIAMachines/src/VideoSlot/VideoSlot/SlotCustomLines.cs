/*
 * Slot variant whose lines configuration file name is supplied by the caller at construction and
 * returned unchanged whenever the base class asks for it through the overridden accessor.
 */
using Evtero.Content;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    public class SlotCustomLines : Slot
    {
        private readonly string m_linesConfigFileName;

        public SlotCustomLines(SlotsGame game, IContentManager commonContentManager, string linesConfigFileName, IDispatcher dispatcher) : base(game, commonContentManager, dispatcher)
        {
            m_linesConfigFileName = linesConfigFileName;
        }

        protected override string GetLinesConfigFileName()
        {
            return m_linesConfigFileName;
        }
    }
}
