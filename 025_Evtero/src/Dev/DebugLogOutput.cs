/*
 * Log output whose WriteLine ignores its input and writes nothing.
 */
namespace Evtero.Dev
{

  public class DebugLogOutput : ILogOuput
  {
    public void WriteLine(string format, params object[] args) { }
  }
}
