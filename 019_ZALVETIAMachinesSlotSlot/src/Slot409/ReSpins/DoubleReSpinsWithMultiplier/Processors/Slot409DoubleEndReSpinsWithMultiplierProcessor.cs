/*
 * Ends double re-spins with multipliers. It starts the internal end process, removes all
 * multiplier sticky icons while that process runs, and returns the end task for the caller to
 * await.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpinsWithMultiplier.Processors
{
	internal class Slot409DoubleEndReSpinsWithMultiplierProcessor : IEndReSpinsProcessor
	{
		private readonly Slot409StickyIconsMultiplierController _stickyIconsMultiplierController;
		private readonly Slot409DoubleRsInternalProcessor _doubleRsInternalProcessor;

		public string ReSpinsType { get; }

		public Slot409DoubleEndReSpinsWithMultiplierProcessor(
			string reSpinsType,
			Slot409DoubleRsInternalProcessor doubleRsInternalProcessor, 
			Slot409StickyIconsMultiplierController stickyIconsMultiplierController
		)
		{
			ReSpinsType = reSpinsType;
			_doubleRsInternalProcessor = doubleRsInternalProcessor;
			_stickyIconsMultiplierController = stickyIconsMultiplierController;
		}

		public Task ProcessAsync(CancellationToken token)
		{
			// Started before RemoveAll, so the icons are removed right after the end process
			// begins, not after it completes.
			var endRsTask = _doubleRsInternalProcessor.EndRsProcessAsync(token);
			_stickyIconsMultiplierController.RemoveAll();
			return endRsTask;
		}
	}
}
