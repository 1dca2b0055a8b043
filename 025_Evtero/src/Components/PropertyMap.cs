using System;
using System.Collections.Generic;


namespace Evtero.Components;

/// <summary>
/// Name-to-property lookup; a lookup miss returns null rather than throwing.
/// </summary>
public class PropertyMap
{
  private readonly Dictionary<string, IPropertyHolder> _dictionary = new Dictionary<string, IPropertyHolder>();
  
  public bool ContainsProperty(string name)
  {
    return _dictionary.ContainsKey(name);    
  }
  
  public IPropertyHolder<U> GetPropertyHolder<U>(string name)
  {
    _dictionary.TryGetValue(name, out IPropertyHolder holder);
    // Also returns null when the name exists but its type is not U.
    return holder as IPropertyHolder<U>;
  }
  
  public IPropertyHolder GetPropertyHolder(string name)
  {
    _dictionary.TryGetValue(name, out IPropertyHolder holder);
    return holder;
  }
  
  public IReadOnlyDictionary<string, IPropertyHolder> PropertyHolders => _dictionary;
  
  public PropertyMap Register<T, U>(string name, Action<T, U> setter, Func<T, U> getter,
    U defaultValue = default) 
    where T : IReflectComponent
  {
    // Dictionary.Add throws if the name is already registered.
    _dictionary.Add(name, new PropertyHolder<T, U>(setter, getter, defaultValue));
    // Returned so registrations can be chained.
    return this;
  }

  /// <summary>
  /// Same as the other Register, for callers that give the default as a nullable value; a null
  /// default stands for the type's default.
  /// </summary>
  public PropertyMap Register<T, U>(string name, Action<T, U> setter, Func<T, U> getter,
    U? defaultValue)
    where T : IReflectComponent
    where U : struct
  {
    return Register(name, setter, getter, defaultValue.GetValueOrDefault());
  }
}
