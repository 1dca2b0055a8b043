/*
 * Writes one value into a named property of every element in a list and reports itself done within
 * the same start call.
 */
using System.Collections.Generic;
using Evtero.Scene.V3;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Sets a property of the elements through their property maps; done at once.
	/// </summary>
	public class PropertyChangeOnceExecute : BaseOnceExecute
	{
		private readonly List<AbstractNode> _elements;
		private readonly object _value;
		private readonly string _propertyName;

		public PropertyChangeOnceExecute(List<AbstractNode> elements, object value, string propertyName, bool isInitial) : base(isInitial)
		{
			_elements = elements;
			_value = value;
			_propertyName = propertyName;
		}

		protected override void InternalStart()
		{
			// The name is looked up in each element's own property map, so the holder is found per
			// element; an empty list goes straight to done.
			foreach (var element in _elements)
				element.GetPropertyMap().GetPropertyHolder(_propertyName).SetObject(element, _value);
			// Done is raised only after every element is set; an exception from a lookup or setter
			// leaves the loop before it is raised.
			RaiseDoneEvent();
		}
	}
}
