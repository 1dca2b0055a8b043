/*
 * Declares a disposable star tooltip initialized with holder and parent nodes, a star count and a
 * state; showing is awaitable, hiding is not.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Tooltips.Abstract;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Collectibles.DuplicatePage
{
	public interface ICollectibleStarConverterTooltip: IDisposable
	{
		void Initialize(ContainerNode tooltipHolder, ContainerNode parentScene, int stars, TooltipState state);

		Task ShowAsync();
        void Hide();
	}
}
