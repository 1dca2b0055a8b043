namespace Evtero.Dev
{
	/// <summary>
	/// Writes each message to one output as a line led by its level, e.g. "[Warning] no font".
	/// </summary>
	public class DefaultLogHandler : ILogHandler
	{
		private readonly ILogOuput _output;

		public DefaultLogHandler(ILogOuput output)
		{
			_output = output;
		}

		public void Log(LogLevel logLevel, string message, object[] args)
		{
			string line = "[" + logLevel + "] " + message;
			// A message without arguments is written as it is, braces and all.
			if (args == null || args.Length == 0)
				_output.WriteLine("{0}", line);
			else
				_output.WriteLine(line, args);
		}
	}
}
