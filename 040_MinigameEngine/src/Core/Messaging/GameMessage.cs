using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Messaging
{
	public class GameMessage : IGameMessage
	{
		/// <summary>
		/// Mirrors the share toggle state for this game message.
		/// </summary>
		public bool IsShare { get; set; }

		/// <summary>
		/// Gets or sets the selection arguments
		/// </summary>
		public SelectionEventArgs SelectionArgs { get; set; }

		/// <summary>
		///     Возвращает или задает текущий раунд
		/// </summary>
		public IRoundMessage RoundMessage { get; set; }

		/// <summary>
		/// Gets or sets whether mini game as whole is ended at the RoundMessage is performed
		/// </summary>
		public bool IsEnded { get; set; }
	}
}
