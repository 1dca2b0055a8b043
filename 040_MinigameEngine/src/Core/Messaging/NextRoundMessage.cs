using System;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Messaging
{
	/// <summary>
	/// Сообщение, содержащее сведения о переходе к другому раунду
	/// </summary>
	public class NextRoundMessage : BaseMessage, INextRoundMessage
	{
		/// <summary>
		/// Инициилизирует новый экземпляр класса <see cref="NextRoundMessage"/>
		/// </summary>
		/// <param name="index">Индекс следующего раунда</param>
		/// <param name="message">Сообщение для следующего раунда</param>
		public NextRoundMessage(int index, IRoundMessage message)
		{
			// Both round animations play by default; callers clear these flags after construction
			// to skip them.
			PlayFinishAnimation = true;
			PlayStartAnimation = true;

			Index = index;
			RoundMessage = message;
			// The round message passed in is mutated, so the caller's instance is marked as
			// initialising a round.
			RoundMessage.Result = MessageResult.InitRound;
			Result = MessageResult.None;
			IsRestore = false;

			// A round never starts with zero picks: zero is raised to one, while negative values
			// pass through unchanged.
			if (message.Picks == 0)
			{
				message.Picks = 1;
			}
		}

		/// <summary>
		/// Gets or sets the index of round
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// Gets or sets the round message
		/// </summary>
		public IRoundMessage RoundMessage { get; set; }



		/// <summary>
		/// Gets or sets a value indicating whether start round animation
		/// should be played
		/// </summary>
		public bool PlayStartAnimation { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether finish round animation
		/// should be played
		/// </summary>
		public bool PlayFinishAnimation { get; set; }
	}
}
