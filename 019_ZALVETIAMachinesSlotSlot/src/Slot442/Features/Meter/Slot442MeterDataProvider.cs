namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Meter
{
	using ZALVETIA.Machines.Core.ReelNetAPI;
	using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
	using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
	
	public class Slot442MeterDataProvider
	{
		private readonly IResponseProvider<Slot442MaasStartGameModel> _startGameResponseProvider;
		private readonly IResponseProvider<Slot442MaasSpinModel> _spinResponseProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="Slot442MeterDataProvider" /> class.
		/// </summary>
		/// <param name="startGameResponseProvider">The start game response provider.</param>
		/// <param name="spinResponseProvider">The spin response provider.</param>
		public Slot442MeterDataProvider(
			IResponseProvider<Slot442MaasStartGameModel> startGameResponseProvider,
			IResponseProvider<Slot442MaasSpinModel> spinResponseProvider)
		{
			_startGameResponseProvider = startGameResponseProvider;
			_spinResponseProvider = spinResponseProvider;
		}

		/// <summary>
		/// Gets the meter progression.
		/// </summary>
		/// <param name="isRestore">The scenario restoration flag</param>
		/// <returns>Task&lt;Slot442MilestoneProgressionModel&gt;.</returns>
		public Slot442MilestoneProgressionModel GetMeterProgression(bool isRestore)
		{
			if (!isRestore)
			{
				// A reset block in the spin response takes precedence over the regular milestones.
				if (_spinResponseProvider.Current?.MilestonesReset == null)
				{
					// May return null when there is no current response or no milestones; callers
					// treat null as nothing to show.
					return _spinResponseProvider.Current?.Milestones?.FreeSpinsProgression;
				}

				return _spinResponseProvider.Current.MilestonesReset.FreeSpinsProgression;
			}

			// On restore the start-game response is used, which must already hold milestones.
			return _startGameResponseProvider.Current.Milestones.FreeSpinsProgression;
		}
	}
}
