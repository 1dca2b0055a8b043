using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Messaging
{
	/// <summary>
	/// Common flags carried by every message: restore, result, source name and the
	/// force-through-queue flag.
	/// </summary>
	public class BaseMessage : IMessageCore
	{
		/// <summary>
		///     Возвращает или задает состояние того, что информация в данном сообщении является восстановленым значением из сохраненного состояния игры
		/// </summary>
		public bool IsRestore { get; set; }

		/// <summary>
		///     Возвращает или задает результирующее состояние этого сообщения
		/// </summary>
		public MessageResult Result { get; set; }

		/// <summary>
		/// Gets or sets the name of this message. This value is not null if the message was raised by the component which has the name
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		///     Возвращает или задает состояние того, что это сообщение должно пробиться через любую блокирующую очередь, даже если она пуста
		///     или согласно текущему состоянию в механизме очередей данное сообщение не может быть передано.
		/// </summary>
		public bool Force { get; set; }
	}
}
