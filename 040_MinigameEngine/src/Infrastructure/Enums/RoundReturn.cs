using System;

namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// Описывает возможные обязательные входные параметры раунда  
	/// </summary>
	[Flags]
	public enum RoundReturn
	{
		/// <summary>
		/// Входные параметры не требуются
		/// </summary>
		None = 0,

		/// <summary>
		/// Требуется результирующая сумма платежов по всем предидущим раундам
		/// </summary>
		TotalWin = 1,

		/// <summary>
		/// Требуется количество фишек, на то число нажатий, которое предоставляется пользователю
		/// </summary>
		Picks = 2,
	}
}
