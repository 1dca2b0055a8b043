using System.Collections.Generic;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;

namespace MinigameEngine.Core.Messaging
{
	/// <summary>
	///     Блок обменных данных
	/// </summary>
	public class RoundMessage : BaseMessage, IRoundMessage, ISharingMessage
	{
		/// <summary>
		/// Shared instance returned by Empty; since it is mutable, any change to it is seen by
		/// every user of Empty.
		/// </summary>
		private static readonly RoundMessage EmptyMessage = new RoundMessage(MessageResult.Any);
		/// <summary>
		/// Backing store for all typed properties; the typed getters cast from it, so storing a
		/// value of the wrong type fails on read.
		/// </summary>
		protected Dictionary<string, object> Properties = new Dictionary<string, object>();

		/// <param name="result">А результирующее состояние этого сообщения</param>
		public RoundMessage(MessageResult result = MessageResult.Any)
		{
			// Every typed property is seeded here so the value-type getters never unbox a null and
			// throw.
			DynamicActions = new Dictionary<string, AbstractAction>();
			TotalWin = 0;
			SelectedValue = 0;
			OtherValues = new List<object>();
			AllValues = new List<object>();
			Picks = 1;
			IsShare = true;
			IsRestore = false;
			Result = result;
			SetPicksManually = false; 
			IsRemoveFromDelayRounds = false;
		}


		/// <summary>
		/// Initializes this message from message
		/// </summary>
		/// <param name="message">The message to copy values from</param>
		public void InitFromRoundMessage(RoundMessage message)
		{
			// Copies the dictionaries themselves, not their values, so lists and actions stay
			// shared with the source message.
			Properties = new Dictionary<string, object>(message.Properties);
			DynamicActions = new Dictionary<string, AbstractAction>(message.DynamicActions);
			IsRestore = message.IsRestore;
			
		}

		public static RoundMessage Empty => EmptyMessage;

		#region Predefined round values 

		/// <summary>
		///     Возвращает или задает сумму платежа
		/// </summary>
		public long TotalWin
		{
			// The stored value must be a boxed long; storing an int under this key makes the cast
			// throw.
			get { return (long)GetPropertyValue(nameof(TotalWin)); }
			set { SetValue(nameof(TotalWin), value); }
		}

		/// <summary>
		///     Возвращает или задает выбраное значение
		/// </summary>
		public long SelectedValue
		{
			get { return (long)GetPropertyValue(nameof(SelectedValue)); }
			set { SetValue(nameof(SelectedValue), value); }
		}

		/// <summary>
		///     Возвращает или задает остальные значения, которые не были включены в операцию TotalWin
		/// </summary>
		public IEnumerable<object> OtherValues
		{
			get { return (IEnumerable<object>)GetPropertyValue(nameof(OtherValues)); }
			set { SetValue(nameof(OtherValues), value); }
		}


		/// <summary>
		///     Возвращает или задает все значения, которые были возвращенны игрой
		/// </summary>
		public IEnumerable<object> AllValues
		{
			get { return (IEnumerable<object>)GetPropertyValue(nameof(AllValues)); }
			set { SetValue(nameof(AllValues), value); }
		}


		/// <summary>
		///     Возвращает или задает количество фишек, на то число нажатий, которое предоставляется пользователю
		/// </summary>
		public int Picks
		{
			get { return (int)GetPropertyValue(nameof(Picks)); }
			set { SetValue(nameof(Picks), value); }
		}

		/// <summary>
		/// Gets or sets the is picks value loaded from configuration 
		/// 
		/// </summary>

		public bool SetPicksManually { get; set; } 


		/// <summary>
		///     Возвращает или задает состояние того, нужно ли отображать доступные пользователю фишки (количество) на панели
		/// </summary>
		public bool IsShare
		{
			get { return (bool)GetPropertyValue(nameof(IsShare)); }
			set { SetValue(nameof(IsShare), value); }
		}

		/// <summary>
		/// Gets or sets the selection arguments
		/// </summary>
		public SelectionEventArgs SelectionArgs
		{
			get { return (SelectionEventArgs)GetPropertyValue(nameof(SelectionArgs)); }
			set { SetValue(nameof(SelectionArgs), value); }
		}

		#endregion


		/// <param name="key">Ключ</param>
		public object GetPropertyValue(string key)
		{
			// Returns null for an unknown key rather than throwing.
			return !Properties.ContainsKey(key) ? null : Properties[key];
		}

		/// <summary>
		/// Adds the key or overwrites it, so repeated sets are harmless.
		/// </summary>
		public void SetValue(string key, object value)
		{
			if (Properties.ContainsKey(key))
			{
				Properties[key] = value;
			}
			else
			{
				Properties.Add(key, value);
			}
		}

		/// <summary>
		/// Writes the unprefixed selection key, unlike the component-prefixed keys set by buttons
		/// components.
		/// </summary>
		public void ApplySelection(int index)
		{
			SetValue(Constants.CurrentSelectedIndexKey, index);
		}

		public object GetSelection()
		{
			return GetPropertyValue(Constants.CurrentSelectedIndexKey);
		}

		/// <summary>
		///     Возвращает словарь именованных действий
		/// </summary>
		public Dictionary<string, AbstractAction> DynamicActions { get; private set; }

		/// <summary>
		/// Gets or sets the states of round from which this round is persisted
		/// and to which it must restored
		/// </summary>
		public IEnumerable<string> States
		{
			get { return (IEnumerable<string>)GetPropertyValue(nameof(States)); }
			set { SetValue(nameof(States), value); }
		}


		/// <summary>
		/// Gets or sets a value indicating whether this round must be removed
		/// from delay rounds, that is from rounds that was persisted with this round
		/// when state serialization occurs
		/// </summary>
		public bool IsRemoveFromDelayRounds { get; set; }
	} 
}
