/*
 * Adapts delegates that take a T, and optionally one P1, to IMethodHolder; each call casts the
 * instance to T, and the indexer gives typeof(P1) at index 0 and null otherwise.
 */
using System;

using Evtero.Utils;


namespace Evtero.Components;

public class MethodHolder<T> : IMethodHolder
  where T : IReflectComponent
{
  private readonly Action<T> _action;
   
  public MethodHolder(Action<T> action)
  {
    _action = action;
  }
  
  public int ParametersCount => 0;
  
  public Type this[int index] => null;
  
  public void Invoke(IReflectComponent instance, params object[] parameters)
  {
    // Any parameters passed are ignored.
    _action((T) instance);
  }
}

public class MethodHolder<T, P1> : IMethodHolder<P1>
  where T : IReflectComponent
{
  private readonly Action<T, P1> _action;
   
  public MethodHolder(Action<T, P1> action)
  {
    _action = action;
  }
  
  public int ParametersCount => 1;

  public Type this[int index] 
  {
    get
    {
      if (index == 0)
        return typeof(P1);
      return null;
    }
  }
  
  public void Invoke(IReflectComponent instance, params object[] parameters)
  {
    // Needs at least one argument, and parameters[0] must cast to P1.
    _action((T) instance, (P1) parameters[0]);
  }

  public void Invoke(IReflectComponent instance, P1 param1)
  {
    _action((T) instance, param1);
  }
}
