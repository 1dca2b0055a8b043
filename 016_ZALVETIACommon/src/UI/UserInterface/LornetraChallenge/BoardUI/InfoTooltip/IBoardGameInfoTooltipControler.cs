/*
 * Declares a disposable tooltip controller configured with parent and tooltip nodes plus show and
 * hide callbacks, with awaitable show and hide methods.
 */
using System;
using System.Threading.Tasks;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.InfoTooltip
{
	public interface IBoardGameInfoTooltipControler: IDisposable
	{
		void Initialize(ControlNode parentScene, ControlNode tooltip, Action show, Action hide);
		Task ShowAsync();
		Task HideAsync();
	}
}
