/*
 * Registry of callable methods keyed by name. Register wraps each delegate in a holder that
 * matches its parameter count. Lookups return null for an unknown name, and registering a name
 * twice throws from Dictionary.Add.
 */
using System;
using System.Collections.Generic;


namespace Evtero.Components;

public class MethodMap
{
  private readonly Dictionary<string, IMethodHolder> _dictionary = 
    new Dictionary<string, IMethodHolder>();
  
  public IMethodHolder GetMethodHolder(string name)
  {
    _dictionary.TryGetValue(name, out IMethodHolder holder);
    return holder;
  }
  
  public IMethodHolder<P1> GetMethodHolder<P1>(string name)
  {
    _dictionary.TryGetValue(name, out IMethodHolder holder);
    // Also null when the name exists but its holder does not implement IMethodHolder<P1>, such as
    // one registered without parameters.
    return holder as IMethodHolder<P1>;
  }
  
  public IReadOnlyDictionary<string, IMethodHolder> MethodHolders => _dictionary;
  
  // Each Register returns the map, so registrations can be chained.
  public MethodMap Register<T>(string name, Action<T> method) 
    where T : IReflectComponent
  {
    _dictionary.Add(name, new MethodHolder<T>(method));
    return this;
  }
  
  public MethodMap Register<T, P1>(string name, Action<T, P1> method) 
    where T : IReflectComponent
  {
    _dictionary.Add(name, new MethodHolder<T, P1>(method));
    return this;
  }
  
  public MethodMap Register<T, P1, P2>(string name, Action<T, P1, P2> method) 
    where T : IReflectComponent
  {
    _dictionary.Add(name, new MethodHolder<T, P1, P2>(method));
    return this;
  }
}
