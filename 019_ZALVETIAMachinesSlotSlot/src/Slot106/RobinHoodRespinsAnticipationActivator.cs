using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;

using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	/// <summary>
	/// Активатор анимации ожидания в конце барабанов робин гуда.
	/// </summary>
	internal class RobinHoodRespinsAnticipationActivator
	{
		private readonly Anticipator[] _anticipators;
		private readonly SoundPlayerSceneObject _sound;
		private bool _soundOnStop;

		/// <summary>
		/// Инициализирует новый экземпляр RobinHoodRespinsAnticipationActivator.
		/// </summary>
		/// <param name="scene">Сцена барабанов robin hood.</param>
		/// <param name="reelConfig">Кофигурация барабанов.</param>
		public RobinHoodRespinsAnticipationActivator(SceneObject scene, IReelsConfig reelConfig)
		{
			// Sized by the full reel count; reels whose scene lacks either object keep a null
			// slot, and Start and StopAll skip them.
			_anticipators = new Anticipator[reelConfig.ReelCount];

			for (int index = 0; index < reelConfig.ReelCount; ++index)
			{
				var video = scene.FindById<SceneObject>($"reel_{index}_anticipation_respin_video");
				var background = scene.FindById<SceneObject>($"reel_{index}_anticipation_respin");

				if (video != null
					&& background != null)
				{
					_anticipators[index] = new Anticipator
					{
						Video = video,
						Background = background
					};
				}
			}

			// Throws if "respins_stop" is missing or holds no sound player.
			_sound = scene.FindById<SceneObject>("respins_stop").FindByType<SoundPlayerSceneObject>()[0];
		}
		/// <summary>
		/// Запускаем анимацию для указанного барабана.
		/// </summary>
		/// <param name="reel">Номер барабана.</param>
		public void Start(int reel)
		{
			if (reel >= 0
				&& reel < _anticipators.Length
				&& _anticipators[reel] != null)
			{
				_anticipators[reel].Video.PostStateMachineEvent("show");
				_anticipators[reel].Background.PostStateMachineEvent("show");

				// на последний пускаем звук сразу
				if (reel == _anticipators.Length - 1)
				{
					_sound.Play();
				}
				else
				{
					_soundOnStop = true;
				}
			}
		}
		/// <summary>
		/// Отменяем анимацию для всех барабанов.
		/// </summary>
		public void StopAll()
		{
			for (int index = 0; index < _anticipators.Length; ++index)
			{
				if (_anticipators[index] != null)
				{
					_anticipators[index].Video.PostStateMachineEvent("default");
					_anticipators[index].Background.PostStateMachineEvent("default");
				}
			}

			if (_soundOnStop)
			{
				// Stop before Play restarts the sound from the beginning if it is still playing.
				_sound.Stop();
				_sound.Play();
			}

			// Reset every time, so the deferred sound fires at most once per Start cycle.
			_soundOnStop = false;
		}

		private class Anticipator
		{
			public SceneObject Video;
			public SceneObject Background;
		}
	}
}
