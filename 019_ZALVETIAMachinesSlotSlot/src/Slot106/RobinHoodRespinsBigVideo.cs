using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;

using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	using ReelsEngine.V2ToV3Migration;

	/// <summary>
	/// Большое видео в фиче подсчета респинов robin hood.
	/// </summary>
	internal class RobinHoodRespinsBigVideo
	{
		private readonly IResourceFactory _resourceFactory;
		private readonly SceneObject _holder;
		private readonly SoundPlayerSceneObject _bgSound;
		private readonly SoundPlayerSceneObject _collapseSound;

		private SceneObject _videoScene;
		private SceneObject _splitScene;

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="RobinHoodRespinsBigVideo"/>.
		/// </summary>
		/// <param name="scene">Сцена слота</param>
		/// <param name="resourceFactory">Фабрика ассетов.</param>
		public RobinHoodRespinsBigVideo(SceneObject scene, IResourceFactory resourceFactory)
		{
			_resourceFactory = resourceFactory;
			_holder = scene.FindById<SceneObject>("big_video_placeholder");
			_bgSound = scene.FindById<SceneObject>("respin_bg_sound").FindByType<SoundPlayerSceneObject>()[0];
			_collapseSound = scene.FindById<SceneObject>("big_video_collapse").FindByType<SoundPlayerSceneObject>()[0];
		}
		/// <summary>
		/// Показать видео.
		/// </summary>
		/// <param name="character">Индекс символа.</param>
		public void Show(int character)
		{
			// перед анимацией построения, видео меняются местами
			_splitScene = _resourceFactory.Load<SceneObject>("slot/big_video_disappear/scene.object");
			// The path is built from the character index; each value needs its own scene asset.
			_videoScene = _resourceFactory.Load<SceneObject>($"slot/big_video_{character}/scene.object");

			// вешаем на холдер
			_holder.AddChild(_splitScene);
			// The video is added after the split scene, so it sits above it in the child order.
			_holder.AddChild(_videoScene);

			
			// уже после этого бегим в анимацию построения рилзов
			_videoScene.PostStateMachineEvent("show");
			// пускаем звук фона для следующих событий
			_bgSound.Play();
		}
		/// <summary>
		/// Скрыть видео.
		/// </summary>
		/// <returns>Действие по скрытию видео.</returns>
		public AbstractIntervalAction Hide()
		{
			// только распад
			return new SequenceInterval(
				new ParallelInterval(
					ReelsEngine.BaseGame.ActionPlans.Sounds.Play(_collapseSound.ToSoundWrapper()),
					_videoScene.PostStateMachineEventAndWait("hide"),
					_splitScene.PostStateMachineEventAndWait("show")),

				// после проигрывания анимации
				new FuncIntervalAction(() =>
				{
					// убираем звук фона
					_bgSound.Stop();
					// убираем объекты
					_holder.RemoveChild(_videoScene);
					// Fields are nulled so a second Hide without a Show fails instead of reusing
					// removed scenes.
					_holder.RemoveChild(_splitScene);
					_videoScene = null;
					_splitScene = null;
				})
			);
		}
	}
}
