/*
 * The dispatcher delivers each per-URL batch through this; a thrown exception requeues the batch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EventStreaming
{
    public interface IEventSender
    {
        Task SendEvents(string url, IEnumerable<EventModel> events);
    }
}
