using System;
using Evtero.Components;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// Takes an element out of the scene, looked up under the target; an element not found is left.
	/// </summary>
	public class RemoveElementExecuteContainer : TargetExecuteContainer
	{
		public RemoveElementExecuteContainer() : base(ExecuteType.RemoveComponentAction)
		{
		}

		protected override Action GetAction(ContainerNode scene, string element, string targetId, MessageContext context)
		{
			return () =>
			{
				var target = string.IsNullOrEmpty(targetId) ? scene : scene.FindByUniqueId(context.EvalAsString(targetId)) as ContainerNode ?? scene;
				var removed = target.FindByUniqueId(context.EvalAsString(element));
				if (removed?.Parent is ContainerNode parent)
					parent.RemoveSceneInUiThread(removed, ComponentRemoveMode.Dispose);
			};
		}
	}
}
