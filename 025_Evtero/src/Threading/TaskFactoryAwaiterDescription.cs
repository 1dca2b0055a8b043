/*
 * Holds a task scheduler together with task creation options as one value.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Evtero.Threading
{
	public struct TaskFactoryAwaiterDescription
	{
		public TaskScheduler TaskScheduler;
		public TaskCreationOptions Options;
	}
}
