/*
 * Keeps components in a list, in the order they were added, and raises ComponentAdded or
 * ComponentRemoved as items enter or leave. Removal events carry the mode the caller passed.
 */
using System.Collections.Generic;


namespace Evtero.Components;

public class ComponentCollection<T> where T : class
{
  private readonly List<T> _all;
  

  public ComponentCollection(int capacity)
  {
    _all = new List<T>(capacity);
  }
  

  public event System.Action<T> ComponentAdded;
  public event System.Action<T, ComponentRemoveMode> ComponentRemoved;
  
  public void Add(T component)
  {
    if (component == null)
      return;
    _all.Add(component);
    if (ComponentAdded != null) 
      ComponentAdded(component);
  }
	
  public void Remove(T component, ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize)
  {
    // Nulls and items not in the list return without an event; only the first equal entry is
    // removed.
    if (component == null || !_all.Remove(component))
      return;
    if (ComponentRemoved != null) 
      ComponentRemoved(component, mode);
  }
	
  public void RemoveAll(ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize)
  {
    if (ComponentRemoved != null)
    {
      // Items are taken from the end and removed before their event fires; the loop runs until the
      // list is empty, so handlers see the shrinking list.
      while (_all.Count > 0)
      {
        T item = _all[_all.Count - 1];
        _all.Remove(item);
        ComponentRemoved(item, mode);
      }
    }
    else
    {
      _all.Clear();
    }
  }
	
  public IReadOnlyList<T> All => _all;
}
