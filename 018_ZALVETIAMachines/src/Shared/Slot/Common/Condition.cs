using System;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
	/// <summary>
	/// Реализация условия на основе функции (без параметров)
	/// </summary>
	public class FuncCondition : ConditionBase
	{
		/// <summary>
		/// The delegate runs on every IsSatisfied call, so the result reflects state at check time,
		/// not at construction.
		/// </summary>
		private readonly Func<bool> _conditionFunc;

		/// <summary>
		/// Инициализирует экземпляр условия
		/// </summary>
		/// <param name="conditionFunc">Функция, представляющая условие</param>
		public FuncCondition(Func<bool> conditionFunc)
		{
			// The delegate is stored without a null check; a null only surfaces when IsSatisfied
			// is called.
			_conditionFunc = conditionFunc;
		}

		/// <summary>
		/// Истина ли условие
		/// </summary>
		/// <returns>Истина/Ложь</returns>
		public override bool IsSatisfied()
		{
			return _conditionFunc();
		}
	}

	/// <summary>
	/// Реализация условия на основе функции (с одним параметром)
	/// </summary>
	public class FuncCondition<T> : ConditionBase<T>
	{
		/// <summary>
		/// The single-argument delegate is evaluated fresh for each context passed to IsSatisfied.
		/// </summary>
		private readonly Func<T, bool> _conditionFunc;

		/// <summary>
		/// Инициализирует экземпляр условия
		/// </summary>
		/// <param name="conditionFunc">Функция, представляющая условие</param>
		public FuncCondition(Func<T, bool> conditionFunc)
		{
			_conditionFunc = conditionFunc;
		}

		/// <summary>
		/// Истина ли условие
		/// </summary>
		public override bool IsSatisfied(T context)
		{
			return _conditionFunc(context);
		}
	}

	/// <summary>
	/// Реализация условия на основе функции (с двумя параметрами)
	/// </summary>
	public class FuncCondition<T1, T2> : ConditionBase<T1, T2>
	{
		/// <summary>
		/// Both arguments are forwarded unchanged to the delegate on every check.
		/// </summary>
		private readonly Func<T1, T2, bool> _conditionFunc;

		/// <summary>
		/// Инициализирует экземпляр условия
		/// </summary>
		/// <param name="conditionFunc">Функция, представляющая условие</param>
		public FuncCondition(Func<T1, T2, bool> conditionFunc)
		{
			_conditionFunc = conditionFunc;
		}

		/// <summary>
		/// Nothing is cached, so two checks with the same arguments can differ if the delegate
		/// reads outside state.
		/// </summary>
		public override bool IsSatisfied(T1 arg1, T2 arg2)
		{
			return _conditionFunc(arg1, arg2);
		}
	}

	/// <summary>
	/// Контейнер стандартных предопределенных условий
	/// </summary>
	public static class ConditionConstants
	{
		/// <summary>
		/// Условие на выигрыш джекпота (за весь спин)
		/// </summary>
		public const string JackpotWin = "JackpotWin";

		/// <summary>
		/// Условие на наличие джекпота в текущем игровом контенте
		/// </summary>
		public const string JackpotUpdate = "JackpotUpdate";

		/// <summary>
		/// Условие на наличие бонуса в текущем игровом контенте
		/// </summary>
		public const string IsFreeSpins = "IsFreeSpins";

		/// <summary>
		/// Условие на наличие изменений в прогресс-баре текущего игрового контента
		/// </summary>
		public const string ProgressUpdate = "ProgressUpdate";

		/// <summary>
		/// Условие проигрывания случайного звука
		/// </summary>
		public const string RandomSoundPlay = "RandomSoundPlay";

		/// <summary>
		/// Условие открытия попапа стартового экрана первой игровой сессии
		/// </summary>
		public const string ShowStartPopup = "ShowStartPopup";
	}
}
