/*
 * Base for systems that an Engine runs. Each system holds its engine and starts active.
 * ActiveChanged and UpdateOrderChanged fire only when the matching property really changes value.
 * Register and Unregister add the system to the engine's SystemCollection or remove it, and the
 * engine's sorted system view listens to that collection.
 */
using System;
using Evtero.Components;

namespace Evtero.Entities
{
  public abstract class AbstractSystem
  {
    public readonly Engine Engine;
    bool _active;
    private int _updateOrder;

    public event Action<AbstractSystem> UpdateOrderChanged;
    public event Action<AbstractSystem> ActiveChanged;

    public abstract void Update(GameTime time);

    protected AbstractSystem(Engine engine)
    {
      this.Engine = engine;
      _active = true;
    }

    public bool Active
    {
      get { return _active; }
      set
      {
        if (_active != value)
        {
          _active = value;
          if (ActiveChanged != null)
            ActiveChanged(this);
        }
      }
    }

    public int UpdateOrder
    {
      get
      {
        return _updateOrder;
      }
      set
      {
        if (_updateOrder != value)
        {
          _updateOrder = value;
          if (this.UpdateOrderChanged != null)
            this.UpdateOrderChanged(this);
        }
      }
    }

    public void Register()
    {
      Engine.SystemCollection.Add(this);
    }

    public void Unregister()
    {
      // The system is passed with ComponentRemoveMode.Remove; what that mode does is decided by
      // the collection.
      Engine.SystemCollection.Remove(this, ComponentRemoveMode.Remove);
    }
  }
}
