/*
 * Times a block of code: Profile starts a stopwatch inside a disposable Measurement, and disposing
 * it stops the watch and sends "<message> took 'N ms'" to a writer, which defaults to Log.Debug.
 */
using System;
using System.Diagnostics;
using XLog;

namespace Core.Utils
{
	public class StopwatchHelper
	{
		private static readonly Logger Log = LogManager.Default.GetLogger(nameof(StopwatchHelper));

		public class Measurement : IDisposable
		{
			private readonly string _message;
			private readonly Stopwatch _stopWatch;
			private readonly Action<string> _writer;

			public Measurement(string message, Action<string> writer)
			{
				_writer = writer;
				_stopWatch = Stopwatch.StartNew();
				_message = message;
			}

			/// <summary>
			/// Read before Dispose, this reports time so far while the stopwatch is still running.
			/// </summary>
			public long Timing => _stopWatch.ElapsedMilliseconds;

			public void Dispose()
			{
				_stopWatch.Stop();
				LogTime();
			}

			private void LogTime()
			{
				// The message fills {1} and the elapsed time fills {0}; N0 rounds and groups
				// digits, so 1234.6 ms is written as "1,235" in an English culture.
				_writer(string.Format("{1} took '{0:N0} ms'", _stopWatch.Elapsed.TotalMilliseconds, _message));
			}
		}

		public static Measurement Profile(string msg, Action<string> writer = null)
		{
			return new Measurement(msg, writer ?? (s => Log.Debug(s.EscapeFormattingBraces())));
		}

		public static Measurement Profile(string msg, Action<string, object[]> writer)
		{
			// Adapts a writer that takes format arguments by giving it the escaped text and an
			// empty argument array.
			var logWriter = writer != null
				? (Action<string>) (s => writer(s.EscapeFormattingBraces(), new object[] {}))
				: s => Log.Debug(s.EscapeFormattingBraces());
			return new Measurement(msg, logWriter);
		}
	}
}
