using System.Collections.Generic;

using Evtero;
using Evtero.Entities;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	using ReelEngineExtentions;

	using ReelsEngine.V2ToV3Migration;

	/// <summary>
	/// Активатор для залипающих символов для робин гуда.
	/// </summary>
	internal class RobinHoodRespinsStickyActivator
	{
		private readonly BaseReelsGame _reelsGame;

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="RobinHoodRespinsStickyActivator"/>.
		/// </summary>
		/// <param name="reelsGame">Игра.</param>
		public RobinHoodRespinsStickyActivator(BaseReelsGame reelsGame)
		{
			_reelsGame = reelsGame;
		}
		/// <summary>
		/// Выставляет пул символов, которые мы налипа-а-а-а-а-а-а-а-л.
		/// </summary>
		/// <param name="icons">Залипающие иконки.</param>
		public void StickOnIcons(List<IconIndex> icons)
		{
			var engine = _reelsGame.ReelEngine;
			var posIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);

			// Moved here from server. Server is where it should be
			foreach (var iconIndex in icons)
			{
				// Если уже есть залипший в строке с указанными координатами, то его больше не создаем
				if (engine.GetStickyIconEntity(iconIndex.Reel, iconIndex.Line) is Entity)
				{
					continue;
				}

				// если остался где-то от предыдущих фиче залинший, ищем стоп
				// залипшего нет, но он нужен - значит был, потерялся - ищем стоп для воссоздания
				var stop = engine.GetStopedEntity(iconIndex.Reel, iconIndex.Line);
				// A sticky icon is created only where a stopped entity exists, because its
				// position is copied from it; icons without one are dropped.
				if (!(stop is null))
				{
					var position = stop.Get<Vector2D>(posIndex);

					// создаём новый
					CreateStickyEntity(engine, position, iconIndex.Reel, iconIndex.Line, iconIndex.DrawableIndex);
				}
			}
		}
		/// <summary>
		/// Показываем шаманскую анимацию вокруг залипшего пула символов.
		/// </summary>
		/// <param name="character">Индекс анимируемого символа.</param>
		public void StartStickyAnimation(int character)
		{
			// показываем шаманскую анимацию продолжения подфичи
			var shamans = _reelsGame.ReelEngine.EntitiesEngine.GetStickyEntities().Array;
			var sound = _reelsGame.ReelEngine.IconModel.GetIconSound(character);

			// запускаем анимацию на каждом залипшем шамане
			// главное - не блокировать поток
			foreach (var entity in shamans)
			{
				_reelsGame.ReelEngine.StartAnimation(entity, string.Empty);
			}

			// запускаем звук запуска анимации
			if (shamans.Length > 0
				&& sound != null)
			{
				sound.Play();
			}
		}
		/// <summary>
		/// Заканчиваем шаманскую анимацию вокруг залипшего пула символов.
		/// </summary>
		/// <param name="character">Индекс анимируемого символа.</param>
		public void StopStickyAnimation(int character)
		{
			// скрываем шаманскую анимацию
			var shamans = _reelsGame.ReelEngine.EntitiesEngine.GetStickyEntities().Array;
			var sound = _reelsGame.ReelEngine.IconModel.GetIconSound(character);

			for (int index = 0; index < shamans.Length; ++index)
			{
				_reelsGame.ReelEngine.StopAnimation(shamans[index], string.Empty);
			}

			// запускаем звук окончания анимации
			if (shamans.Length > 0
				&& sound != null)
			{
				sound.Stop();
			}
		}
		/// <summary>
		/// Убрать все залипшие символы с барабанов.
		/// </summary>
		public void ClearIcons()
		{
			_reelsGame.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
		}

		// Entity Holder.
		private static Entity CreateStickyEntity(ReelEngine engine, Vector2D position, int reel, int line, int id)
		{
			var entity = new Entity(engine.EntitiesEngine);

			entity.AddComponent(ComponentNames.Position, position);
			entity.AddComponent(ComponentNames.DrawableIndex, id);
			entity.AddComponent(ComponentNames.ReelIndex, reel);
			entity.AddComponent(ComponentNames.LineIndex, line);
			entity.AddComponent(ComponentNames.Visible, true);
			// This marker makes the entity count as sticky for GetStickyEntities and
			// RemoveAllStickyIconEntities.
			entity.AddComponent(StickyWildSystem.StickyWildMarker, true);
			entity.Register();

			return entity;
		}
	}
}
