/*
 * Counts the dance board features in progress and is satisfied only when none are. Trigger and
 * restore messages add one and finish messages subtract one. Each change raises Changed with the
 * new result.
 */
using Slots.Common;
using ZALVETIA.Machines.Shared.Slot.Common;
using static ZALVETIA.Machines.Slot.Components.BoardGame.DanceBoardEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
	public class Slot212DanceBoardEventsCountCondition :
		ObservingCondition,
		IListener<FeatureTriggered>,
		IListener<FeatureRestored>,
		IListener<FeatureFinished>
	{
		private int _featureCount;
		public override event System.Action<bool> Changed;

		public Slot212DanceBoardEventsCountCondition(IEventAggregator eventAggregator) : base(eventAggregator)
		{
		}

		public override bool IsSatisfied()
		{
			return _featureCount == 0;
		}

		public void Handle(FeatureTriggered message)
		{
			SetFeatureCount(_featureCount + 1);
		}

		public void Handle(FeatureRestored message)
		{
			SetFeatureCount(_featureCount + 1);
		}
		
		public async void Handle(FeatureFinished message)
		{
			// The finish message is awaited first, so the count drops only after it completes. The
			// check below keeps the count from going negative.
			await message;
			if (_featureCount > 0)
			{
				SetFeatureCount(_featureCount - 1);
			}
		}
		
		private void SetFeatureCount(int count)
		{
			_featureCount = count;
			Changed?.Invoke(IsSatisfied());
		}
	}
}
