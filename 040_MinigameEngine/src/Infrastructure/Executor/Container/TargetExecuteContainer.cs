using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Scene.V3;
using Evtero.Xml;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// A step that changes the scene tree for each element, under a target element (the scene
	/// itself when none is given); the change is made when the step runs.
	/// </summary>
	public abstract class TargetExecuteContainer : ElementExecuteContainer
	{
		private const string TargetIdAttribute = "targetId";

		public string TargetId;

		protected TargetExecuteContainer(ExecuteType type) : base(type)
		{
		}

		public override void Load(XmlNode element)
		{
			base.Load(element);
			TargetId = element.GetAttributeAsString(TargetIdAttribute);
		}

		protected abstract Action GetAction(ContainerNode scene, string element, string targetId, MessageContext context);

		protected override IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, List<string> elements, MessageContext context)
		{
			var targets = string.IsNullOrEmpty(TargetId) ? new List<string>() : context.EvalAsEnumerable<string>(TargetId).ToList();
			for (int i = 0; i < elements.Count; ++i)
			{
				var action = GetAction(scene, elements[i], targets.GetValueByIndex(i), context);
				yield return new ActionOnceExecute(new FuncIntervalAction(action, false), scene, IsInitial);
			}
		}
	}
}
