/*
 * Checks that the default log handler prefixes each message with its level, formats arguments,
 * keeps the braces of argument-less messages and drops messages below the set level.
 */
using System.Collections.Generic;
using Evtero.Dev;

// The log handler is process-wide: no other test may log while one replaces it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EngineCore.Tests
{
	public class LogTests
	{
		private sealed class Lines : ILogOuput
		{
			public readonly List<string> Written = new List<string>();
			public void WriteLine(string format, params object[] args) => Written.Add(string.Format(format, args));
		}

		[Fact]
		public void MessagesAreLedByTheirLevelAndBracesWithoutArgumentsStayAsWritten()
		{
			var output = new Lines();
			var previous = (Log.Handler, Log.LogLevel);
			Log.Handler = new DefaultLogHandler(output);
			Log.LogLevel = LogLevel.UpInfo;
			try
			{
				Log.Warning("no font {0} at size {1}", "Sans", 12);
				// Lines runs string.Format on whatever it receives, and Format throws on these
				// bare braces. The expected line therefore means the handler passes such text in a
				// form Format leaves unchanged.
				Log.Error("json {\"a\": 1} not read");
				Log.Debug("dropped below the level");
			}
			finally
			{
				(Log.Handler, Log.LogLevel) = previous;
			}

			Assert.Equal(new[] { "[Warning] no font Sans at size 12", "[Error] json {\"a\": 1} not read" }, output.Written);
		}
	}
}
