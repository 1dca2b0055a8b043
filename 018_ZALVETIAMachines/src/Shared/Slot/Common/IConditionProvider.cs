namespace ZALVETIA.Machines.Shared.Slot.Common
{
	/// <summary>
	/// Определяет интерфейс провайдера условий
	/// </summary>
	public interface IConditionProvider
	{
		/// <summary>
		/// Регистриует условие по ключу
		/// </summary>
		/// <param name="key">Ключ</param>
		/// <param name="condition">Условие</param>
		void RegisterCondition(string key, IConditionBase condition);

		/// <summary>
		/// Возвращает условие по ключу
		/// </summary>
		/// <typeparam name="T">Тип контекста условия</typeparam>
		/// <param name="key">Ключ</param>
		/// <returns>Условие с заданным ключом</returns>
		ICondition<T> GetGenericCondition<T>(string key);

		/// <summary>
		/// Возвращает условие по ключу
		/// </summary>
		/// <typeparam name="TCondition">Тип контекста условия</typeparam>
		/// <param name="key">Ключ</param>
		/// <returns>Условие с заданным ключом</returns>
		TCondition GetCondition<TCondition>(string key) where TCondition : IConditionBase;
	}
}
