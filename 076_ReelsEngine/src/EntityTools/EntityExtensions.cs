/*
 * Extension methods let an Entity or Engine be called with EntityComponent wrappers; each typed
 * call forwards to the wrapper, so the choice between name and Index stays in one place.
 */
using System;
using Evtero.Entities;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.EntityTools
{
	public static class EntityExtensions
	{
		public static void Add<T>(this Entity entity, EntityComponent<T> component, T value)
		{
			component.Add(entity, value);
		}

		public static void Set<T>(this Entity entity, EntityComponent<T> component, T value)
		{
			component.Set(entity, value);
		}

		public static T Get<T>(this Entity entity, EntityComponent<T> component)
		{
			return component.Get(entity);
		}

		public static void Remove<T>(this Entity entity, EntityComponent<T> component)
		{
			component.Remove(entity);
		}

		/// <summary>
		/// Here T is chosen by the caller, not by the wrapper.
		/// </summary>
		public static T Get<T>(this Entity entity, EntityComponent component) => entity.Get<T>(component.ComponentIndex);

		public static Filter GetFilterByIndex(this Engine engine, params EntityComponent[] components)
		{
			// The indexes keep the order of the arguments, and an empty call passes an empty
			// array.
			var indexes = new Index[components.Length];
			for (Int32 i = 0; i < components.Length; i++)
				indexes[i] = components[i].ComponentIndex;
			return engine.GetFilterByIndex(indexes);
		}
	}
}
