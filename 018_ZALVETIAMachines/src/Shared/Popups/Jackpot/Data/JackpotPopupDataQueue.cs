using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Data
{
    /// <summary>
    /// The won jackpots waiting for their popups, in the order the machine's workers put them: the jackpot popup takes
    /// the first as it opens.
    /// </summary>
    public class JackpotPopupDataQueue
    {
        private readonly Queue<JackpotPopupDto> _queue = new Queue<JackpotPopupDto>();

        public int Count => _queue.Count;

        public void Put(JackpotPopupDto popupDto)
        {
            _queue.Enqueue(popupDto);
        }

        public bool TryTake(out JackpotPopupDto popupDto)
        {
            return _queue.TryDequeue(out popupDto);
        }
    }
}
