/*
 * Wraps a getter that reads a C from a T; Get and GetObject both cast the instance to T and call
 * it.
 */
using System;


namespace Evtero.Components;

public class ComponentHolder<T, C> : IComponentHolder<C>
  where T : IReflectComponent
{
  private readonly Func<T, C> _getter;
  

  public ComponentHolder(Func<T, C> getter)
  {
    _getter = getter;
  }
  
  public object GetObject(IReflectComponent instance)
  {
    return _getter((T) instance);
  }
  
  public C Get(IReflectComponent instance)
  {
    return _getter((T) instance);
  }
}
