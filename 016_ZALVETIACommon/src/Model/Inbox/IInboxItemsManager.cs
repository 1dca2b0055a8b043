using System.Collections.Generic;
using Slots.Common.Entities.Inbox;
using System.Threading.Tasks;

namespace ZALVETIA.Common.Model.Inbox
{
	/// <summary>
	/// Inbox manager. Defines logic for Inbox.
	/// </summary>
	public interface IInboxItemsManager<T> where T : IInboxEntity
	{
		/// <summary>
		///  Get items list from storage.
		/// </summary>
		/// <returns>List of Items from storage</returns>
		Task<List<T>> GetItemsAsync();

		/// <summary>
		/// Update items from source.
		/// </summary>
		/// <returns>Completion task.</returns>
		Task UpdateItemsAsync();
	}
}
