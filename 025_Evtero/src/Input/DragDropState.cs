/*
 * Four drag and drop states, valued 0 through 3 in declared order.
 */
namespace Evtero.Input
{
	public enum DragDropState
	{
		Begin,
		Drag,
		Drop,
		Cancelled
	}
}
