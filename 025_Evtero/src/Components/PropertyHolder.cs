/*
 * Stores the setter, getter and default value of a property on component type T, with typed access
 * and object access, both of which cast the instance to T. PropertyType pairs U's Type with the id
 * that Type2Int.Default.RegisterType<U>() returns when the holder is built.
 */
using System;

using Evtero.Utils;


namespace Evtero.Components;

public struct PropertyType
{
  public Type Type;
  public int TypeId;

  public PropertyType(Type type, int typeId)
  {
    Type = type;
    TypeId = typeId;
  }
}

class PropertyHolder<T, U> : IPropertyHolder<U>
  where T : IReflectComponent
{
  private readonly PropertyType _propertyType;
	private readonly U _defaultValue;
  private readonly Action<T, U> _setter;
  private readonly Func<T, U> _getter;
	

	public PropertyHolder(Action<T, U> setter, Func<T, U> getter, U defaultValue)
  {
		_propertyType = new PropertyType(typeof(U), Type2Int.Default.RegisterType<U>());
		_defaultValue = defaultValue;
    _setter = setter;
    _getter = getter;
	}
	
  public PropertyType PropertyType => _propertyType;
	
  public void Set(IReflectComponent instance, U value)
  {
    _setter((T) instance, value);
  }
  
  public U Get(IReflectComponent instance)
  {
    return _getter((T) instance);
  }

	public void SetObject(IReflectComponent instance, object value)
  {
		// Unboxing cast: a value of another type, or null when U is a value type, throws.
		_setter((T) instance, (U) value);
	}
	
  public object GetObject(IReflectComponent instance)
  {
    return _getter((T) instance);
  }

	public object DefaultObject => _defaultValue;

	public U DefaultValue => _defaultValue;
}
