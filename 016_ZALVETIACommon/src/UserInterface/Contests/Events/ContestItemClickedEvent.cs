/*
 * Carries a user's numeric id and UserSnId string as the data of a contest item click.
 */
namespace ZALVETIA.Common.UserInterface.Contests.Events
{
	public class ContestItemClickedEvent
	{
		public long UserId { get; }
		public string UserSnId { get; }
		public ContestItemClickedEvent(long userId, string userSnId)
		{
			UserId = userId;
			UserSnId = userSnId;
		}
	}
}
