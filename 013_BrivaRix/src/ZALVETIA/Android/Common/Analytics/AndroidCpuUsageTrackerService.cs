/*
 * Measures the app process's CPU usage as a percentage by sampling /proc/self/stat once a second
 * on a GameTimer. Start and Stop are reference-counted. The first Start reads the kernel clock
 * tick rate through getconf once and starts the timer. The last Stop clears the samples and stops
 * the timer. Each tick converts user, kernel and start-time ticks to milliseconds and compares
 * them with the previous sample. CpuUsage stays -1 until two samples exist, after any sampling
 * error, and after the last Stop.
 */
using System;
using ZALVETIA.Common.Analytics.Cpu;
using Evtero;
using Evtero.Dev;

namespace ZALVETIA.Android.Common.Analytics
{
    public class AndroidCpuUsageTrackerService : ICpuUsagePlatformTracker
    {
        private const int UpdateIntervalMs = 1_000;
        private readonly GameTimer _timer;
        private double _lastUserTimeMs;
        private double _lastKernelTimeMs;
        private double _lastAppUpTimeMs;
        private long _clkTck;
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(AndroidCpuUsageTrackerService), null);
        /// <summary>
        /// -1 means no measurement is available.
        /// </summary>
        private int _lastCpuUsage = -1;
        /// <summary>
        /// Number of Start calls not yet matched by Stop; only the transitions to 1 and to 0 act.
        /// </summary>
        private int _serviceUsageAmount;

        public AndroidCpuUsageTrackerService()
        {
            _timer = new GameTimer(UpdateIntervalMs);
            _timer.Elapsed += UpdateData;
            // The timer is created stopped so that sampling begins only after Start has obtained
            // the tick rate.
            _timer.Stop();
        }

        public void Start()
        {
            _serviceUsageAmount++;
            if (_serviceUsageAmount == 1)
            {
                try
                {
                    // The tick rate is cached across stop and start cycles.
                    if (_clkTck == 0)
                    {
                        Java.Lang.Process process = Java.Lang.Runtime.GetRuntime().Exec("getconf CLK_TCK");
                        var reader = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(process.InputStream));
                        try
                        {
                            // If parsing fails, _clkTck stays 0 and the catch below stops the
                            // timer. The query runs again only after the count returns to zero and
                            // Start is called again.
                            _clkTck = long.Parse(
                                reader.ReadLine()
                            );
                        }
                        finally
                        {
                            reader.Close();
                            process.Destroy();
                        }
                    }

                    _timer.Start();
                }
                catch (Exception e)
                {
                    _timer.Stop();
                    Log.Error("Error during service start", e);
                }
            }
        }

        public void Stop()
        {
            _serviceUsageAmount--;
            if (_serviceUsageAmount == 0)
            {
                // Zeroing the previous uptime makes the next sample a baseline rather than a
                // measurement.
                _lastUserTimeMs = 0;
                _lastKernelTimeMs = 0;
                _lastAppUpTimeMs = 0;
                _lastCpuUsage = -1;
                _timer.Stop();
            }
        }

        public int CpuUsage => _lastCpuUsage;

        private void UpdateData()
        {
            try
            {
                // Milliseconds since boot, including deep sleep.
                double appUpTimeMs = global::Android.OS.SystemClock.ElapsedRealtime();
                // https://www.kernel.org/doc/html/latest/filesystems/proc.html#id10
                using var statFile = new Java.IO.RandomAccessFile("/proc/self/stat", "r");
                var parseProcRandomAccessFile = statFile
                    .ReadLine()
                    .Split(' ');

                // https://man7.org/linux/man-pages/man5/proc_pid_stat.5.html
                // fields 14, 15, 22 - since index is 0-based, those is index 13, 14, 21 respectively
                double userTimeMs = long.Parse(parseProcRandomAccessFile[13]) * 1000.0 / _clkTck;
                double kernelTimeMs = long.Parse(parseProcRandomAccessFile[14]) * 1000.0 / _clkTck;
                double processUpTimeMs = long.Parse(parseProcRandomAccessFile[21]) * 1000.0 / _clkTck;
                // Field 22 is the process start time after boot. For example, 500000 ms since boot
                // minus a start at 200000 ms gives a process age of 300000 ms.
                double currAppUpTimeMs = appUpTimeMs - processUpTimeMs;

                double diffUserTime = userTimeMs - _lastUserTimeMs;
                double diffKernelTime = kernelTimeMs - _lastKernelTimeMs;
                double diffAppTime = currAppUpTimeMs - _lastAppUpTimeMs;
                // The first sample after a start or reset only records the baseline.
                if (_lastAppUpTimeMs != 0)
                {
                    // For example, if user time grows 300 ms and kernel time grows 100 ms over
                    // 1000 ms of process time, the result is 40. Time from several cores can push
                    // the value above 100.
                    _lastCpuUsage = (int)System.Math.Round(100 * ((diffUserTime + diffKernelTime) / diffAppTime));
                }

                _lastUserTimeMs = userTimeMs;
                _lastKernelTimeMs = kernelTimeMs;
                _lastAppUpTimeMs = currAppUpTimeMs;
            }
            catch (Exception e)
            {
                Log.Error("Error during updating data", e);
                // After an error, sampling stays stopped until a full Stop and Start cycle.
                _lastCpuUsage = -1;
                _timer.Stop();
            }
        }
    }
}
