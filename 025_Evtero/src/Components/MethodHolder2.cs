/*
 * Wraps a two-parameter action on components of type T so it can be called typed or with an object
 * array. Both paths cast the instance to T, which throws when it is another type.
 */
using System;

namespace Evtero.Components;

/// <summary>
/// A registered two-parameter method of components of type T.
/// </summary>
public class MethodHolder<T, P1, P2> : IMethodHolder<P1, P2>
  where T : IReflectComponent
{
  private readonly Action<T, P1, P2> _action;

  public MethodHolder(Action<T, P1, P2> action)
  {
    _action = action;
  }

  public int ParametersCount => 2;

  public Type this[int index] => index == 0 ? typeof(P1) : index == 1 ? typeof(P2) : null;

  public void Invoke(IReflectComponent instance, params object[] parameters)
  {
    // Needs at least two array elements. A null element for a value-type parameter, or an element
    // of the wrong type, throws when it is cast.
    _action((T) instance, (P1) parameters[0], (P2) parameters[1]);
  }

  public void Invoke(IReflectComponent instance, P1 param1, P2 param2)
  {
    _action((T) instance, param1, param2);
  }
}
