using System.Threading.Tasks;

using ZALVETIA.Machines.Shared;

using Evtero.Components;

using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	using Components.ProgressPanel;

	using ReelsEngine.BaseGame.ReelNetAPI;

	using Slots.Common.API.Model.Machine;

	/// <summary>
	/// Бонус Bullseye.
	/// </summary>
	internal class RobinHoodScatterBonus : SlotBonus
	{
		private readonly int _sectors;
		private readonly int _offset;

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="RobinHoodScatterBonus"/>.
		/// </summary>
		/// <param name="eventAggregator">Агрегатор евентов.</param>
		/// <param name="sectorsCount">Колв-во секторов на барабане.</param>
		public RobinHoodScatterBonus(IEventAggregator eventAggregator, int sectorsCount, int offset)
			: base(eventAggregator)
		{
			_sectors = sectorsCount;
			_offset = offset;
		}

		/// <summary>
		/// Создать попап в отдельном потоке, не репортя о ошибках.
		/// </summary>
		/// <returns>Попап.</returns>
		private Task<RobinHoodScatterPopup> CreateScatterPopupAsync()
		{
			// Load and Init run on a thread-pool thread; their exceptions surface only when the
			// task is awaited.
			var task = Task.Run(() =>
			{
				var popup = new RobinHoodScatterPopup(ResourceFactory, "slot/popups/scatter/scene.object", _sectors, _offset);
				popup.Load();
				popup.Init();

				return popup;
			});

			return task;
		}
		/// <inheritdoc />
		public override async Task<SlotBonusResult> Run(SpinResult spinResult)
		{
			using (var popup = await CreateScatterPopupAsync())
			{
				popup.SceneObject.CenterSceneFullPosition();
				// закрепил спин на время работы попапа
				/// <see cref="ZALVETIA.MultiGames.Machines.Games.Slot.Components.Request.PendingSpinComponent"/>
				/// <see cref="ZALVETIA.MultiGames.Machines.Games.Slot.Components.Request.StopSpinComponent"/>
				_eventAggregator.SendMessageAsync<Events.SlotEvents.PopupIsOpened>();
				try
				{
				_eventAggregator.SendMessageAsync(new Events.SlotEvents.ShowNormalEvent(popup.SceneObject, popup.PopupCompletionSource));

				// Показали попап - ждем, пока закроют.
				int wheelIndex = await popup.WaitForResult();

				// запутил спин на время работы попапа
				var response = await MinigameRequestor.SendScatterRequestAsync(wheelIndex);

				// такого случиться не должно
				if (response == null)
				{
					throw new System.OperationCanceledException($"{nameof(response)} is null");
				}

				// Choose indexes ScatterInfos and must lie within its bounds.
				var info = response.ScatterInfos[response.Choose];
				// Waits for both the result animation and the popup closing, so a popup closed
				// early does not hang the bonus.
				await Task.WhenAll(popup.ShowResult(response.Choose, info.Bonus),
					popup.PopupCompletionSource.Task);

				return new SlotBonusResult { ScatterInfo = info, ProgressivePrize = response.ProgressivePrize };
				}
				finally
				{
					// сбросил спин
					_eventAggregator.SendMessageAsync<Events.SlotEvents.PopupIsClosed>();
				}
			}
		}
	}
}
