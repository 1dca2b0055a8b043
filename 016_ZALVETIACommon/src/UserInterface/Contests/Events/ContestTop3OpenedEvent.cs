/*
 * An event with no data; its type alone is the message.
 */
namespace ZALVETIA.Common.UserInterface.Contests.Events
{
	public class ContestTop3OpenedEvent
	{
		public ContestTop3OpenedEvent()
		{
		}
	}
}
