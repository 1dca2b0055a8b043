/*
 * Implements the round-component contract with no behaviour. Source is never assigned, so it stays
 * null, and setting Enable changes nothing on the scene.
 */
using Evtero.Components;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Components
{
	public class EndGameComponent : IEndGameComponent
	{
		#region Implementation of IRoundComponent

		public ContainerNode Source { get; }

		public bool Enable { get; set; }

		public void Dispose()
		{
		}

		public void ProceedMessage(IMessageCore message)
		{
		}

		public void Start()
		{
		}

		#endregion
	}
}
