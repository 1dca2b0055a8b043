using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.Components.CashIcons
{
	/// <summary>
	/// Определяет поведение контроллера иконок с фомовым выриантом
	/// </summary>
	public interface ICashIconsController
	{
		/// <summary>
		/// Регистрирует иконку
		/// </summary>
		/// <param name="iconModel">Модель иконки на барабане</param>
		/// <param name="iconId">Идентификатор иконки</param>
		/// <param name="iconPrice">Цена иконки</param>
		void RegisterIcon(IIconModel iconModel, int iconId, double iconPrice);

		/// <summary>
		/// Обновляет состояние текущей ставки
		/// </summary>
		void UpdateBet(double bet);

		/// <summary>
		/// Shows the given icons' amounts at the bet times the multiplier (until the bet is updated again).
		/// </summary>
		void ApplyMultiplier(IList<int> iconIds, double bet, int multiplier);
	}

	/// <summary>
	/// Определяет поведение контроллера иконок с фомовым выриантом
	/// </summary>
	public interface ICashIconsController<out TItem> : ICashIconsController where TItem : CashIconItem
	{
		/// <summary>
		/// Перечисляет активные иконки, на которые передаются выставленные учреждения
		/// </summary>
		IEnumerable<TItem> Icons { get; }
	}
}
