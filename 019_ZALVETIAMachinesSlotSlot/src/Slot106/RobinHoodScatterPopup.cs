/*
 * Runs the scatter wheel popup. Load reads the scene and creates PopupCompletionSource, and Init
 * then looks up the scene parts, hooks the spin button and builds the wheel controller.
 * WaitForResult starts music and stars and returns a task. A button press completes that task and
 * spins the wheel. ShowResult then stops the wheel on the chosen sector, plays the win, hides the
 * popup and completes PopupCompletionSource, checking between steps whether that task was
 * cancelled.
 */
using System;
using System.Threading.Tasks;

using ZALVETIA.Machines.Slot.SlotCommon.Slot106;

using Evtero;
using Evtero.Actions;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;

using Slots.Common.Exceptions;
using Slots.Common.Machines;
using Slots.Common.Navigation;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	/// <summary>
	/// Попап-колесо скаттера.
	/// </summary>
	internal class RobinHoodScatterPopup : ISceneObjectHolder, IDisposable
	{
		#region Fields

		private readonly IResourceFactory _resourceFactory;
		private readonly string _scenePath;

		/// <summary>
		/// Stays null until WaitForResult runs, so clicks before that are ignored.
		/// </summary>
		private TaskCompletionSource<int> _buttonTaskSource;

		// Controllers.
		private RobinHoodWheelController _wheelController;

		/// <summary>
		/// Both are passed to the wheel controller, and _sectors also wraps the stop sector in
		/// ShowResult.
		/// </summary>
		private readonly int _sectors;
		private readonly int _offset;

		// Button view
		private Button _wheelButtom;
		private SceneObject _wheelBg;
		private SceneObject _buttonBg;
		private SceneObject _wheel;

		// Music
		private SceneObject _music;
		private SceneObject _voice;
		/// <summary>
		/// Chosen by sector parity: for example sector 3 plays _click1 and sector 4 plays _click0.
		/// </summary>
		private SceneObject _click0;
		private SceneObject _click1;

		// Effect
		private SceneObject _stars;
		private SceneObject _glow;

		// Sound
		private SceneObject _winSound;
		#endregion

		/// <summary>
		/// Created in Load. ShowResult completes it with true, and if its task is cancelled
		/// ShowResult returns at its next check.
		/// </summary>
		public TaskCompletionSource<bool> PopupCompletionSource { get; private set; }

		public SceneObject SceneObject { get; private set; }

		/// <summary>
		/// Инициализирует новый экземпляр RobinHoodScatterPopup
		/// </summary>
		/// <param name="resourceFactory">Фабрика ассетов.</param>
		/// <param name="scenePath">Путь к сцене.</param>
		/// <param name="sectorsCount">Кол-во секторов.</param>
		public RobinHoodScatterPopup(IResourceFactory resourceFactory, string scenePath, int sectorsCount, int offset)
		{
			_resourceFactory = resourceFactory;
			_scenePath = scenePath;
			_sectors = sectorsCount;
			_offset = offset;
		}
		/// <summary>
		/// Загружает сцену попапа.
		/// </summary>
		public void Load()
		{
			SceneObject = _resourceFactory.Load<SceneObject>(_scenePath);

			// On a null load this throws before PopupCompletionSource is created.
			if (SceneObject == null)
			{
				throw new ResourceException($"Resource '{_scenePath}' couldn't be loaded");
			}

			PopupCompletionSource = new TaskCompletionSource<bool>();
		}
		/// <summary>
		/// Инициализирует новый экземпляр попапа.
		/// </summary>
		public void Init()
		{
			InitializeComponents();

			// Init must follow Load, because InitializeComponents reads SceneObject.
			_wheelButtom.Clicked += WheelButtomOnTouchUp;
			_wheelController = new RobinHoodWheelController(_wheel, _sectors, _offset);
			_wheelController.SectorChanged += WheelControllerOnSector;
		}

		// WheelController handler
		private void WheelControllerOnSector(int sector)
		{
			// чередуем звуки клаков
			var sound = sector % 2 == 0 ? _click0 : _click1;

			// Posting default first returns the sound to its default state, so each sector posts
			// click afresh.
			sound.PostStateMachineEvent("default");
			sound.PostStateMachineEvent("click");
		}
		// Button view handlers.
		private void WheelButtomOnTouchUp()
		{
			// важно, для расчета
			if (_buttonTaskSource != null
				&& !_buttonTaskSource.Task.IsCompleted)
			{
				// Always completes with 0. Unsubscribing together with the IsCompleted guard lets
				// a press act only once per popup.
				_buttonTaskSource.SetResult(0);
				_wheelButtom.Clicked -= WheelButtomOnTouchUp;
				_wheelButtom.PostStateMachineEvent("press");
				_glow.PostStateMachineEvent("show");

				// стартуем в быстром режиме
				_wheelController.Start(2500);
			}
		}

		/// <summary>
		/// Ожидает получение результата от попапа.
		/// </summary>
		/// <returns>Результат от попапа.</returns>
		public Task<int> WaitForResult()
		{
			// начинаем музыку
			_music.PostStateMachineEvent("play_music");
			_stars.PostStateMachineEvent("show");

			// Each call replaces the source, and a press completes only the latest one.
			_buttonTaskSource = new TaskCompletionSource<int>();

			return _buttonTaskSource.Task;
		}
		/// <summary>
		/// Отображает результат из попапа.
		/// </summary>
		/// <param name="index">Индекс результата для выоговаривания.</param>
		/// <param name="isBonus">Бонусный выигрыш.</param>
		public async Task ShowResult(int index, bool isBonus)
		{
			// для остановки работы при закрытии попапа
			var task = PopupCompletionSource.Task;
				  
			// Checked first so that a cancelled popup never starts stopping the wheel.
			if (task.IsCanceled)
			{
				return;
			}

			// вычисляем когда
			_wheelController.Stop((_sectors - index) % _sectors, 5000, out int ms);

			// ждём окончания
			await GameTimer.Wait(ms);

			// Stop gets the target sector counted backwards: with 12 sectors, index 3 gives 9 and
			// index 0 gives 0 instead of 12. The ms value filled in by Stop is awaited before this
			// check.
			if (task.IsCanceled)
			{
				return;
			}

			// запуск событий результата
			_winSound.PostStateMachineEvent("play");

			// The win state must finish before the popup parts are hidden.
			await _buttonBg.PostStateMachineEventAsync("win");

			if (task.IsCanceled)
			{
				return;
			}

			// закрытие попапа
			_voice.PostStateMachineEvent(isBonus ? "bullseye_bonus" : "free_spins");
			_buttonBg.PostStateMachineEvent("hide");
			_wheelBg.PostStateMachineEvent("hide");
			_wheelButtom.PostStateMachineEvent("hide");
			// Only the wheel hide is awaited, while the other hides run alongside it.
			await _wheel.PostStateMachineEventAsync("hide");

			if (task.IsCanceled)
			{
				return;
			}

			// Run waits for this task together with ShowResult before returning the bonus result.
			PopupCompletionSource.SetResult(true);
		}

		// Disposal.
		public void Dispose()
		{
			// The null check covers a popup whose Load never ran or failed.
			SceneObject?.Dispose();
		}

		public void InitializeComponents()
		{
			_wheelButtom = SceneObject.FindById<Button>("btn_spin");
			_buttonBg = SceneObject.FindById<SceneObject>("btn_bg");
			_wheelBg = SceneObject.FindById<SceneObject>("wheel_bg");
			_wheel = SceneObject.FindById<SceneObject>("wheel");
			_music = SceneObject.FindById<SceneObject>("music");
			_voice = SceneObject.FindById<SceneObject>("voices");
			_click0 = SceneObject.FindById<SceneObject>("click_sound");
			_click1 = SceneObject.FindById<SceneObject>("click_sound2");
			_stars = SceneObject.FindById<SceneObject>("stars");
			_glow = SceneObject.FindById<SceneObject>("glow");
			_winSound = SceneObject.FindById<SceneObject>("win_sound");
		}
	}
}
