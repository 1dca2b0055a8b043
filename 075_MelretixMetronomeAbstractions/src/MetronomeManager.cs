/*
 * Holds a global IMetronome that buffers up to 1000 events until Init installs another, then
 * replays that buffer into it.
 */
namespace Melretix.Metronome.Abstractions
{
	public static class MetronomeManager
	{
		public static IMetronome Instance { get; private set; } = new HistoryEventsMetronome(1000);

		public static void Init(IMetronome metronome)
		{
			IMetronome oldInstance = Instance;
			// Swapped before the replay so that Publish sends buffered events to the new instance.
			Instance = metronome;

			if(oldInstance is HistoryEventsMetronome historyEventsMetronome)
			{
				foreach(IMetronomeEvent e in historyEventsMetronome.GetStoredEvents())
				{
					Publish(e);
				}
			}
		}

		public static void Publish(IMetronomeEvent e)
		{
			Instance.Publish(e);
		}
	}
}
