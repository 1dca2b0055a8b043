/*
 * Log output that writes each formatted line to the console.
 */
using System;


namespace Evtero.Dev
{

  public class ConsoleLogOutput : ILogOuput
  {
    public void WriteLine(string format, params object[] args)
    {
      Console.WriteLine(format, args);
    }
  }
}
