/*
 * Registry of component getters keyed by the component type C, so a holder can be looked up by
 * Type or by generic argument; a missing key gives null.
 */
using System;
using System.Collections.Generic;


namespace Evtero.Components;

public class ComponentMap
{
  private readonly Dictionary<Type, IComponentHolder> _dictionary = new Dictionary<Type, IComponentHolder>();
  
  public IComponentHolder GetComponentHolder(Type type)
  {
    _dictionary.TryGetValue(type, out IComponentHolder holder);
    return holder;
  }
  
  public IComponentHolder<C> GetComponentHolder<C>()
  {
    _dictionary.TryGetValue(typeof(C), out IComponentHolder holder);
    return holder as IComponentHolder<C>;
  }
  
  public IReadOnlyDictionary<Type, IComponentHolder> ComponentHolders => _dictionary;
  
  public void Register<T, C>(Func<T, C> getter) where T : IReflectComponent
  {
    // Dictionary.Add throws if a holder for C already exists, even when T differs.
    _dictionary.Add(typeof(C), new ComponentHolder<T, C>(getter));
  }
}
