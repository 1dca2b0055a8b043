using Evtero.Ext;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	/// <summary>
	/// Верхняя надпись с информацией о прохождении респинов робин гуда.
	/// </summary>
	internal class RobinHoodRespinsInfo
	{
		private readonly SceneObject _info;

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="RobinHoodRespinsInfo"/>.
		/// </summary>
		/// <param name="scene">Сцена слота.</param>
		public RobinHoodRespinsInfo(SceneObject scene)
		{
			_info = scene.FindById<SceneObject>("respin_feature");
		}

		/// <summary>
		/// Показать надпись.
		/// </summary>
		/// <param name="respin">Номер респина, для выбора нужного состояния.</param>
		public void Show(int respin)
		{
			// Any respin count above 1 posts "respin_1"; 1 or less posts "respin_2_idle".
			_info.PostStateMachineEvent(respin > 1 ? "respin_1" : "respin_2_idle");
		}
		/// <summary>
		/// Скрыть надпись.
		/// </summary>
		/// <param name="skipped">Разница состояний (одно из них соответствует тому что все респины пропущены).</param>
		public void Hide(bool skipped)
		{
			// "hide_1" is used when all reels were already satisfied and the respins were skipped.
			_info.PostStateMachineEvent(skipped ? "hide_1" : "hide_2");
		}
	}
}
