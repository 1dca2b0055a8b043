/*
 * Static logger that forwards Debug, Info, Warning and Error calls, with their format arguments,
 * to the shared Handler. A message is dropped when no Handler is set, or when its level has no bit
 * in common with the LogLevel mask, which starts as UpInfo.
 */
namespace Evtero.Dev
{

  public static class Log
  {
    public static ILogHandler Handler;
    public static LogLevel LogLevel = LogLevel.UpInfo;
    
    
    
    public static void Debug(string message, params object[] args)
    {
      Logging(LogLevel.Debug, message, args);
    }

    public static void Info(string message, params object[] args)
    {
      Logging(LogLevel.Info, message, args);
    }

    public static void Warning(string message, params object[] args)
    {
      Logging(LogLevel.Warning, message, args);
    }

    public static void Error(string message, params object[] args)
    {
      Logging(LogLevel.Error, message, args);
    }

    private static void Logging(LogLevel logLevel, string message, object[] args)
    {
      if (Handler == null)
        return;
      if ((logLevel & LogLevel) != 0)
        Handler.Log(logLevel, message, args);
    }
  }
}
