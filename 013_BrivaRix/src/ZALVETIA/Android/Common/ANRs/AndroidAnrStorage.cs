using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using XLog;

namespace ZALVETIA.Android.Common.ANRs
{
    /// <summary>
    /// Keeps each freeze as a JSON file in the app's files, so that the next session reports
    /// what this one could not.
    /// </summary>
    internal class AndroidAnrStorage
    {
        private readonly Logger _logger = LogManager.Default.GetLogger<AndroidAnrStorage>();
        private readonly string _folder;

        public AndroidAnrStorage()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ANRs"))
        {
        }

        public AndroidAnrStorage(string folder)
        {
            _folder = folder;
        }

        public void Write(AndroidAnrModel anr)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(PathOf(anr), JsonConvert.SerializeObject(anr));
        }

        /// <summary>
        /// The stored freezes, oldest first; a file that does not read is skipped.
        /// </summary>
        public IEnumerable<AndroidAnrModel> ReadAll()
        {
            if (!Directory.Exists(_folder))
            {
                return Enumerable.Empty<AndroidAnrModel>();
            }

            var anrs = new List<AndroidAnrModel>();
            foreach (var file in Directory.GetFiles(_folder, "*.json"))
            {
                try
                {
                    anrs.Add(JsonConvert.DeserializeObject<AndroidAnrModel>(File.ReadAllText(file)));
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                    _logger.Error($"Unreadable ANR report {file}", e);
                }
            }

            return anrs.Where(anr => anr != null).OrderBy(anr => anr.OccuredTime).ToList();
        }

        public void Delete(AndroidAnrModel anr)
        {
            File.Delete(PathOf(anr));
        }

        private string PathOf(AndroidAnrModel anr) => Path.Combine(_folder, anr.GetId() + ".json");
    }
}
