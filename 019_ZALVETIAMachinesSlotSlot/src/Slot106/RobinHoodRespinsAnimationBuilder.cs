using System.Linq;

using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;

using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	using RespinsSlot;

	/// <summary>
	/// Анимация респинов в слоте Robin Hood.
	/// </summary>
	internal class RobinHoodRespinsAnimationBuilder : DefaultRespinsAnimationBuilder
	{
		private readonly RobinHoodRespinsInfo _info;
		private readonly RobinHoodRespinsBigVideo _video;
		private readonly RobinHoodRespinsStickyActivator _stickyActivator;
		private readonly RespinsAnimationContext _context;
		private readonly RobinHoodReelParams _parameters;
		private readonly RobinHoodActionPlanBuilder _planBuilder;
		private readonly bool[] _stickedReelsCache;
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="RobinHoodRespinsAnimationBuilder"/>.
		/// </summary>
		/// <param name="parameters">Параметры слота.</param>
		/// <param name="actionPlanBuilder">Контейнер с планами действий.</param>
		/// <param name="context">Контекст анимации.</param>
		public RobinHoodRespinsAnimationBuilder(RobinHoodReelParams parameters, RobinHoodActionPlanBuilder actionPlanBuilder, RespinsAnimationContext context, RobinHoodRespinsInfo info, RobinHoodRespinsBigVideo video, RobinHoodRespinsStickyActivator stickyActivator, IEventAggregator eventAggregator)
			: base(actionPlanBuilder, context)
		{
			_context = context;
			_info = info;
			_video = video;
			_stickyActivator = stickyActivator;
			_parameters = parameters;
			_planBuilder = actionPlanBuilder;
			_eventAggregator = eventAggregator;
			// One flag per respinned reel; set once a reel holds as many restored sticky icons as
			// RespinnedReels requires, and reset only in StopToEndRespinsAnimation.
			_stickedReelsCache = new bool[parameters.RespinnedReels.Count];
		}

		/// <inheritdoc />
		public override AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
		{
			// показ видео про восстановление респинов
			return new FuncIntervalAction(() =>
			{
				_video.Show(_parameters.Character);
			});
		}
		/// <inheritdoc />
		public override AbstractIntervalAction MakeRequestToStopRespinsAnimation(SpinResponse current)
		{
			// если ещё не набралось достаточное кол-во залипших символов
			// возвращаем заглушку, без анимаций
			// чтобы не дёргать подфичи зря
			if (_stickedReelsCache.All(x => x))
			{
				return new EmptyIntervalAction(0);
			}

			// после ответа от сервера анимируем остановку прокрутки
			return _planBuilder.BuildStopRespinPlan(
				_stickedReelsCache,
				current.ReSpinCount,
				current.ViewReels,
				current.WinLines,
				_context.ReelsGame.GameConfig.AnticipationConfig,
				_context.ReelsGame.GameConfig.FreeSpinConfig,
				_context.GameEnvironment.FreeSpinSoundModel);
		}
		/// <inheritdoc />
		public override AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
		{
			// переход: выигрышная линия -> первый респин из подфичи
			// показываем видео про начало подфичи (это только один раз!)
			// дальше об этом событии мы не узнаем, это вызывает скриптовое событие

			// последовательно выполняем анимации
			return new SequenceInterval(
				current.WinLines.Count > 0
				 ? base.StopToBeginRespinsAnimation(current)
				 : new EmptyIntervalAction(),
				new FuncIntervalAction(() =>
				{
					_video.Show(_parameters.Character);
				}),
				ActionPlans.Sounds.Stop(_context.GameEnvironment.RegularSpinSoundModel.GetStartSpinSound()));
		}
		/// <inheritdoc />
		public override AbstractIntervalAction StopToRespinsAnimation(SpinResponse current)
		{
			// Sent on every transition into a respin, before the base animation is built, not when
			// it runs.
			_eventAggregator.SendMessageAsync(new Events.SlotEvents.PopupIsOpened());
			// переход: выигрышная линия -> респин из подфичи
			// повторно выполняем код из базового класса,
			// т.к. данный метод ещё вызовется при переходе из каждого респина в каждый респин подфичи
			// Архитектура не позволяет из базового класа применить фильтрацию по конкретному событию
			return base.StopToRespinsAnimation(current);
		}
		/// <inheritdoc />
		public override AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
		{
			// склеиваем последовательно старое состояние и текущие целевые иконки
			// тем самым получаем состояние барабанов, в котором ожидаем увидеть все иконки
			var source = current.ViewReels;

			// создаём список залипающий иконок
			// это будут не только только текущие залипшие,
			// но и все рассыпавшиеся до этого
			// их нужно было оставить
			var icons = new System.Collections.Generic.List<ReelsEngine.BaseGame.IconIndex>();
			// смещение индекса начала анимации относительно символа
			int characterIndex = _parameters.Character + 13;
			// виндексы начала анимации
			int wildIndex = 20;

			// если сервера прислал склеившиеся иконки, чтобы не разваливать картинку,
			// то продолжаем выводить залипшие иконки в тех барабанах, где они были залиты нами еще до сервера
			if (_context.SpinResult.restoredIconsIndexes != null
				&& _context.SpinResult.restoredIconsIndexes.Count > 0)
			{
				var prev = _context.SpinResult.restoredIconsIndexes;
				var conf = _context.ReelsGame.ReelEngine.ReelConfig;
				var counter = new int[_parameters.RespinnedReels.Count];

				foreach (var index in prev)
				{
					// Restored indexes are row-major across the whole grid: with 5 reels, index 12
					// is reel 2, line 2.
					int reel = index % conf.ReelCount;
					int line = index / conf.ReelCount;

					// учитываем только залипание в бонусных барабанах бонусной игры
					if (reel < _parameters.RespinnedReels.Count)
					{
						// становимся в тех барабанах, в которых ставим залипание, так как мы видим, оно нужно
						_stickedReelsCache[reel] = ++counter[reel] >= _parameters.RespinnedReels[reel];
						// Wilds get drawable 20; every other icon gets Character + 13, so
						// Character 2 gives 15.
						var did = source[reel][line] == _parameters.WildId ? wildIndex : characterIndex;

						icons.Add(new IconIndex(reel, line, did, true));
					}
				}
			}

			// если не набралось достаточное кол-во залипающих иконок
			// возвращаем заглушку вместо старта респинов
			// чтобы не включать анимации залипания
			if (_stickedReelsCache.All(x => x))
			{
				return new EmptyIntervalAction(0);
			}

			// The pause below lasts as long as the character icon's default action, so the sticky
			// animation is stopped only after it has played once.
			int characterSoundDuration = (int)_context.ReelsGame.ReelEngine.IconModel.Icon(_parameters.Character, true/*in*/).GetActions()[string.Empty].DurationInMilliseconds;

			// анимируем запуск респинов
			return new SequenceInterval(
				// показываем заголовок
				// только после этого дём начитку про залипающие иконки
				new FuncIntervalAction(() =>
				{
					// обновляем счётчик
					_info.Show(current.ReSpinCount);
					// выставляем залипающие иконки
					_stickyActivator.StickOnIcons(icons);
					// показываем шаманскую анимацию залипания
					_stickyActivator.StartStickyAnimation(characterIndex);
				}),
				new EmptyIntervalAction(characterSoundDuration), // пауза
				// "выключаем" шаманскую анимацию залипания
				new FuncIntervalAction(() =>
				{
					_stickyActivator.StopStickyAnimation(characterIndex);
				}),
				// "запускаем" барабаны
				_planBuilder.BuildStartRespinPlan(
									_stickedReelsCache,
									_context.ReelsGame.GameConfig.FreeSpinConfig,
									_context.GameEnvironment.FreeSpinSoundModel));
		}
		/// <inheritdoc />
		public override AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
		{
			// перед выполнением базовой анимации необходимо очистить состояние слота
			bool skipped = _stickedReelsCache.All(x => x);

			// Cleared so the next feature starts with no reel counted as stuck.
			for (int index = 0; index < _stickedReelsCache.Length; ++index)
			{
				_stickedReelsCache[index] = false;
			}

			// анимируем завершения подфичи:
			// 1. Убираем заголовок (с подсчётом респинов)
			// 2. Убираем все залипающие иконки
			// 3. Видео об окончании подсчёта респинов и переход на линии
			return new SequenceInterval(
				new FuncIntervalAction(() =>
				{
					_info.Hide(skipped);
					_stickyActivator.ClearIcons();
				}),
				_video.Hide(),
				current.FreeSpins.Count > 0
					? base.StopToEndRespinsAnimation(current)
					: new EmptyIntervalAction());
		}
	}
}
