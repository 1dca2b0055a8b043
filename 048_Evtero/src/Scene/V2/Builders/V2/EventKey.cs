using System.Collections.Generic;

namespace Evtero.Scene.V2.Builders.V2
{
	/// <summary>
	/// Используется как ключ для регистрации события сигнала в коллекции событий
	/// </summary>
	public struct EventKey
	{
		public string Name;
		public object Instance;
		public EventKey(string name, object instance)
		{
			Name = name;
			Instance = instance;
		}
	}

	/// <summary>
	/// Используется для регистрации слушателя события в SignalEventTranslator
	/// </summary>
	public class EventComparer : IEqualityComparer<EventKey>
	{
		/// <summary>
		/// Проверка ключей на эквивалентность
		/// </summary>
		public bool Equals(EventKey x, EventKey y)
		{
			// Instance is compared by reference, so two distinct but equal objects give different
			// keys.
			return x.Name == y.Name && x.Instance == y.Instance;
		}

		/// <summary>
		/// Получение хэш-кода ключа события
		/// </summary>
		public int GetHashCode(EventKey obj)
		{
			// Name and Instance must not be null here, or hashing throws; Equals itself accepts
			// nulls.
			return obj.Name.GetHashCode() ^ obj.Instance.GetHashCode();
		}
	}
}
