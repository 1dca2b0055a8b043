/*
 * Queues formatted events and delivers them in batches through an IEventSender. SendEvent puts
 * models into a pending queue; Collect holds raw events that arrive before any configuration
 * exists. Dispatch moves the pending queue and the retry queue of earlier failures out under their
 * locks, groups the models by the URL of their event type in the current config and sends each
 * group; a failed group goes back into the retry queue. Dispatch runs on timer ticks, when
 * DispatchPeriod changes to a positive value, and when the pending count reaches DispatchSize. An
 * optional stream keeps both queues as JSON between runs: the constructor reads and empties it,
 * and NotifyAppIsClosing writes it.
 */
using EventStreaming.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EventStreaming
{
    public class EventDispatcher : IDisposable
    {
        private Timer _timer;
        private TimeSpan _dispatchPeriod;
        private int _dispatchSize;

        /// <summary>
        /// Pending events not yet attempted, locked on itself; it is replaced as a whole only while
        /// loading from storage in the constructor.
        /// </summary>
        private Queue<EventModel> _events = new Queue<EventModel>();
        /// <summary>
        /// Events whose send failed; the next dispatch retries them ahead of the pending ones.
        /// </summary>
        private Queue<EventModel> _eventsFailedToSend = new Queue<EventModel>();
        /// <summary>
        /// Raw events received before a configuration existed; they are formatted on the next
        /// SendEvent.
        /// </summary>
        private readonly Queue<ESEventBase> _eventsCollection = new Queue<ESEventBase>();

        /// <summary>
        /// Must be readable and writable; this class disposes it in Dispose.
        /// </summary>
        private Stream _queuesStorage;

        internal readonly EventModelFormatter ModelFormatter;
        internal readonly IEventSender EventSender;

        private EventsConfig _eventsConfig;

        public EventDispatcher(IEventSender eventSender,
            EventModelFormatter modelFormatter,
            Stream queuesStorage)
        {
            EventSender = eventSender;
            ModelFormatter = modelFormatter;

            _queuesStorage = queuesStorage;
            if (_queuesStorage != null)
            {
                if (!_queuesStorage.CanRead)
                {
                    throw new Exception("Stream is not readable");
                }

                if (!_queuesStorage.CanWrite)
                {
                    throw new Exception("Stream is not writeable");
                }

                LoadQueuesFromJson();
            }
        }

        private void LoadQueuesFromJson()
        {
            string jsonEvents = null;

            if (_queuesStorage != null)
            {
                jsonEvents = new StreamReader(_queuesStorage).ReadToEnd();
                // Truncating after the read keeps saved queues from being loaded again on a later
                // run unless NotifyAppIsClosing writes them back.
                _queuesStorage.SetLength(0);

                if (jsonEvents != null)
                {
                    // The expected shape is a JSON array of two queues, [failed, pending], the
                    // order NotifyAppIsClosing writes; a missing or null entry keeps that queue
                    // empty.
                    var jsonData = JsonConvert.DeserializeObject(jsonEvents, typeof(Queue<EventModel>[])) as Queue<EventModel>[];
                    if (jsonData != null)
                    {
                        if (jsonData.Length > 0 && jsonData[0] != null)
                        {
                            _eventsFailedToSend = jsonData[0];
                        }

                        if (jsonData.Length > 1 && jsonData[1] != null)
                        {
                            _events = jsonData[1];
                        }
                    }
                }
            }
        }

        public void Configure(EventsConfig eventsConfig)
        {
            _eventsConfig = eventsConfig;
        }

        internal TimeSpan DispatchPeriod
        {
            get { return _dispatchPeriod; }
            set
            {
                if (_dispatchPeriod != value)
                {
                    _dispatchPeriod = value;

                    if (_timer != null)
                        _timer.Dispose();

                    _timer = null;

                    // A zero or negative period leaves no timer, so only size-triggered dispatch
                    // remains; otherwise pending events are flushed at once and the first tick
                    // comes one full period later.
                    if (_dispatchPeriod > TimeSpan.Zero)
                    {
                        Dispatch();
                        _timer = new Timer(OnTimerTick, null, _dispatchPeriod, _dispatchPeriod);
                    }
                }
            }
        }

        internal int DispatchSize
        {
            get { return _dispatchSize; }
            set
            {
                if (_dispatchSize != value)
                {
                    _dispatchSize = value;

                    int count;
                    lock (_events)
                    {
                        count = _events.Count;
                    }

                    // Lowering the size below the current count flushes at once: with 5 pending,
                    // setting 3 dispatches. A size of 0 turns the size trigger off.
                    if (count >= _dispatchSize && _dispatchSize > 0)
                    {
                        Dispatch();
                    }
                }
            }
        }
        
        internal void SendEvent(ESEventBase e, EventInfo eventInfo, EventsConfig cfg, Func<EventInfo, bool> cond)
        {
            Queue<ESEventBase> collectedEvents;
            lock (_eventsCollection)
            {
                // Copying and clearing under one lock means each early event is taken by exactly
                // one SendEvent call, even across threads.
                collectedEvents = new Queue<ESEventBase>(_eventsCollection);
                _eventsCollection.Clear();
            }

            var events = collectedEvents
                .Select(t =>
                {
                    var ei = cfg.Get(t);
                    // Early events are filtered with cond against the config now in effect, and
                    // those that fail it or format to null are dropped.
                    return cond(ei) ? ModelFormatter.GetEventModel(t, ei, cfg) : null;
                })
                .Where(m => m != null)
                .ToList();

            var model = ModelFormatter.GetEventModel(e, eventInfo, cfg);
            if (model != null)
            {
                // The collected events go first and the current event last, keeping arrival order
                // in the queue.
                events.Add(model);
            }

            int currentQueueSize;
            lock (_events)
            {
                foreach (var ev in events)
                    _events.Enqueue(ev);

                currentQueueSize = _events.Count;
            }

            if (currentQueueSize >= DispatchSize && DispatchSize > 0)
            {
                Dispatch();
            }
        }

        internal void Collect(ESEventBase e)
        {
            lock (_eventsCollection)
            {
                _eventsCollection.Enqueue(e);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper used by the timer and the property setters, so they never wait
        /// for sending to finish.
        /// </summary>
        private async void Dispatch()
        {
            await DispathcAsync();
        }

        private async Task DispathcAsync()
        {
            Queue<EventModel> events;
            Queue<EventModel> eventsFailedToSend;
            lock (_events)
            {
                // Both queues are snapshotted and cleared before sending, so events queued during
                // the await belong to the next dispatch.
                events = new Queue<EventModel>(_events);
                _events.Clear();
            }
            lock (_eventsFailedToSend)
            {
                eventsFailedToSend = new Queue<EventModel>(_eventsFailedToSend);
                _eventsFailedToSend.Clear();
            }

            await SendEvents(eventsFailedToSend, events);
        }

        private async Task SendEvents(Queue<EventModel> eventsFailedToSend, Queue<EventModel> events)
        {
            if (EventSender == null)
            {
                return;
            }

            var eventsByUrl = new Dictionary<string, Queue<EventModel>>();
            // Failed events come first, so retries go out ahead of newer events within each URL
            // batch.
            foreach (var model in eventsFailedToSend.Concat(events))
            {
                string url;
                try
                {
                    // The URL comes from the config entry keyed by the model's event_type field,
                    // which the formatter copies from the event object; an unknown type, a missing
                    // field or no config at all throws and goes to the catch below.
                    url = _eventsConfig.Events[model.Data["event_type"]].Url;
                }
                catch
                {
                    // An event whose URL cannot be looked up is requeued on its own; the others are
                    // still sent below.
                    OnSendFailed(new Queue<EventModel>(new[] { model }));
                    continue;
                }

                if (eventsByUrl.ContainsKey(url))
                {
                    eventsByUrl[url].Enqueue(model);
                }
                else
                {
                    var q = new Queue<EventModel>();
                    q.Enqueue(model);
                    eventsByUrl[url] = q;
                }
            }

            foreach (var urlEvents in eventsByUrl)
            {
                try
                {
                    // One call per URL, each awaited in turn.
                    await EventSender.SendEvents(urlEvents.Key, urlEvents.Value);
                }
                catch
                {
                    // A failure requeues the whole URL batch, not single events.
                    OnSendFailed(urlEvents.Value);
                }
            }

        }

        /// <summary>
        /// Appended under the lock; nothing is sent here, so these wait for the next dispatch.
        /// </summary>
        private void OnSendFailed(Queue<EventModel> events)
        {
            lock (_eventsFailedToSend)
            {
                foreach (var model in events)
                {
                    _eventsFailedToSend.Enqueue(model);
                }
            }
        }

        private void OnTimerTick(object state)
        {
            Dispatch();
        }

        public void NotifyAppIsClosing()
        {
            if (_queuesStorage == null)
            {
                return;
            }

            // Written in [failed, pending] order to match the loader; both locks are held during
            // serialization so neither queue changes mid-write.
            var data = new[] { _eventsFailedToSend, _events };
            string jsonData;
            lock (_events)
            {
                lock (_eventsFailedToSend)
                {
                    jsonData = JsonConvert.SerializeObject(data);
                }
            }

            // The writer is flushed but not disposed, so the stream stays open until Dispose
            // closes it.
            var streamWriter = new StreamWriter(_queuesStorage);
            streamWriter.WriteLine(jsonData);
            streamWriter.Flush();
        }

        /// <summary>
        /// Dispose does not save the queues, so NotifyAppIsClosing must run first for pending
        /// events to survive.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
                _timer.Dispose();

            if (_queuesStorage != null)
                _queuesStorage.Dispose();
        }
    }
}
