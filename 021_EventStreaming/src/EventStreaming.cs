/*
 * EventStreamingService loads a configuration, holds the sampling seeds and variables, and decides
 * for each event whether to pass it to the EventDispatcher. Configuration comes either from a URL,
 * with a stream cache as fallback, or directly as an EventsConfig; both paths end in
 * Configure(EventsConfig), which updates the service and the dispatcher together. Until then,
 * SendEvent only collects events in the dispatcher. Variables go into the dispatcher's formatter
 * tables under its lock, and setting user_id also sets the value used for user id range checks.
 */
using EventStreaming.Utils;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace EventStreaming
{
    public interface IEventStreaming
    {
        long Seed { get; set; }
        TimeSpan DispatchPeriod { get; set; }

        int DispatchSize { get; set; }

        EventsConfig Config { get; }

        void Configure(EventsConfig conf);

        void SetVariable(string key, string value);
        void SetVariable(string key, Func<string> valueGetter);
        void ClearVariable(string key);

        void SendEvent(ESEventBase e);
    }

    public class EventStreamingService : IEventStreaming
    {
        private const int MaxPercent = 100;
        private const string UserIdText = "user_id";

        /// <summary>
        /// The user_id value modulo 100, or 0 when unset or unparseable; it is compared with
        /// UserIdRange bounds.
        /// </summary>
        private long _userIdSeed;
        private readonly EventDispatcher _dispatcher;

        private EventsConfig _conf;

        public EventStreamingService(EventDispatcher eventDispatcher)
        {
            EnableClientSegmentation = true;
            // Random.Next is non-negative, so Seed % 100 puts this instance in one of 100 sampling
            // buckets.
            Seed = new Random().Next();

            _dispatcher = eventDispatcher;
        }


        /// <summary>
        /// Empty text, or a parse result of null, returns false; parse exceptions propagate to the
        /// callers' catch blocks.
        /// </summary>
        private bool ApplyConfig(string strConfig)
        {
            if (!string.IsNullOrEmpty(strConfig))
            {
                var parser = new EventConfigParser();
                var cfg = parser.Parse(strConfig);
                if (cfg != null)
                {
                    Configure(cfg);
                    return true;
                }
            }
            return false;
        }

        private async Task<bool> ConfigureFromWeb(string configUrl, Stream cache, Func<HttpClient> createClient)
        {
            bool configured = false;

            try
            {
                string strConfig;
                // The client from createClient is disposed after each attempt, so the factory must
                // return a fresh one every time.
                using (var httpClient = createClient())
                {
                    strConfig = await (await httpClient.GetAsync(configUrl))
                        .Content.ReadAsStringAsync();
                }

                configured = ApplyConfig(strConfig);
                // The cache is overwritten only with text that parsed into a config, so a bad
                // download never replaces a good cached copy.
                if (configured && cache != null)
                {
                    var streamWriter = new StreamWriter(cache);
                    cache.SetLength(0);
                    streamWriter.WriteLine(strConfig);
                    streamWriter.Flush();
                }
            }
            catch
            {
            }

            return configured;
        }

        private bool ConfigureFromCache(Stream cache)
        {
            string strConfig;
            bool configured = false;
            try
            {
                // Reads from the stream's current position to its end.
                strConfig = new StreamReader(cache).ReadToEnd();
                configured = ApplyConfig(strConfig);
            }
            catch
            {
            }

            return configured;
        }

        public async Task Configure(string configUrl, Stream cache, Func<HttpClient> createClient)
        {
            if (cache != null)
            {
                if (!cache.CanRead)
                {
                    throw new Exception("Stream is not readable");
                }

                if (!cache.CanWrite)
                {
                    throw new Exception("Stream is not writeable");
                }
            }

            bool cacheIsAlreadyTried = false;
            // Tries the web first; on the first failure it reads the cache once and stops if that
            // parses. Otherwise it waits one minute and tries the web again, with no limit, so the
            // returned task completes only after some config has been applied.
            while (!await ConfigureFromWeb(configUrl, cache, createClient))
            {
                if (!cacheIsAlreadyTried && cache != null)
                {
                    cacheIsAlreadyTried = true;
                    if (ConfigureFromCache(cache))
                    {
                        break;
                    }
                }
                await Task.Delay(TimeSpan.FromMinutes(1));
            }

            // The cache stream is disposed here, so the caller must not use it after this task
            // completes.
            if (cache != null)
                cache.Dispose();
        }

        public long Seed { get; set; }
        public bool EnableClientSegmentation { get; set; }
        public TimeSpan DispatchPeriod
        {
            get { return _dispatcher.DispatchPeriod; }
            set { _dispatcher.DispatchPeriod = value; }
        }

        public int DispatchSize
        {
            get { return _dispatcher.DispatchSize; }
            set { _dispatcher.DispatchSize = value; }
        }

        public EventsConfig Config => _conf;

        public void Configure(EventsConfig conf)
        {
            _conf = conf;
            _dispatcher.Configure(conf);
        }

        public void SetVariable(string key, string value)
        {
            lock (_dispatcher.ModelFormatter.Lock)
            {
                _dispatcher.ModelFormatter.Variables[key] = value;
            }

            // For example, "12345" gives 45, and a non-numeric value makes TryParse set 0.
            if (key == UserIdText)
            {
                long.TryParse(value, out _userIdSeed);
                _userIdSeed %= MaxPercent;
            }
        }

        public void SetVariable(string key, Func<string> valueGetter)
        {
            lock (_dispatcher.ModelFormatter.Lock)
            {
                _dispatcher.ModelFormatter.DynamicVariables[key] = valueGetter;
            }
        }

        public void ClearVariable(string key)
        {
            lock (_dispatcher.ModelFormatter.Lock)
            {
                _dispatcher.ModelFormatter.Variables.Remove(key);
                _dispatcher.ModelFormatter.DynamicVariables.Remove(key);
            }
        }

        /// <summary>
        /// Before any config, the event is only collected; it is filtered and formatted on the
        /// first SendEvent after configuration, not when Configure runs.
        /// </summary>
        public void SendEvent(ESEventBase e)
        {
            if (_conf == null)
            {
                _dispatcher.Collect(e);
                return;
            }

            var eventInfo = _conf.Get(e);
            if (Condition(eventInfo))
            {
                _dispatcher.SendEvent(e, eventInfo, _conf, Condition);
            }
        }

        /// <summary>
        /// Unknown types never pass, and with segmentation off every known type does; otherwise the
        /// user id range or percent sampling decides.
        /// </summary>
        private bool Condition(EventInfo eventInfo)
        {
            if (eventInfo == null)
            {
                return false;
            }

            if (!EnableClientSegmentation)
            {
                return true;
            }

            var userIdRange = eventInfo.UserIdRange;
            // With Seed 1234 and percent 20, 1234 % 100 = 34 and 34 < 20 fails, so the event is
            // skipped.
            if (userIdRange == null)
            {
                // The comparison uses <, so a percent of 0 lets no seed through.
                return Seed % 100 < eventInfo.GetPercent(_conf);
            }
            else
            {
                // With user_id "12345" the seed is 45, so a range of 40 to 49 passes.
                return _userIdSeed >= userIdRange.min && _userIdSeed <= userIdRange.max;
            }
        }

        public void NotifyAppIsClosing()
        { 
            _dispatcher.NotifyAppIsClosing();
        }
    }
}
