/*
 * Awaits every handler of a multicast async delegate in subscription order; a plain call would run
 * all the handlers but return only the last one's task.
 */
namespace Nucleus.Extensions
{
  using System;
  using System.Threading.Tasks;

  public static class FuncOfTaskExtensions
  {
    public static async Task InvokeAsync<T1>(this Func<T1, Task> funcOfTask, T1 arg1)
    {
      if (funcOfTask != null)
      {
        // A handler that throws stops the loop, so later handlers are not invoked; a null delegate
        // does nothing.
        foreach (var @delegate in funcOfTask.GetInvocationList())
        {
          var handler = (Func<T1, Task>) @delegate;
          await handler(arg1).ConfigureAwait(false);
        }
      }
    }

    public static async Task InvokeAsync<T1, T2>(this Func<T1, T2, Task> funcOfTask, T1 arg1, T2 arg2)
    {
      if (funcOfTask != null)
      {
        foreach (var @delegate in funcOfTask.GetInvocationList())
        {
          var handler = (Func<T1, T2, Task>) @delegate;
          await handler(arg1, arg2).ConfigureAwait(false);
        }
      }
    }
  }
}
