/*
 * Builds a round component from its configuration. It formats the template value with each index
 * from 0 up to Count minus 1 and looks up each resulting id in the round scene, with '.' as the
 * path separator. Ids that are not found are skipped, so the list can be shorter than Count.
 * ButtonSet and its aliases become a ButtonsComponent, Share wraps the first button found, and any
 * other type throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Interface;

namespace MinigameEngine.Core.Components
{

	public class TouchableFactory
	{
		private readonly ContainerNode _rootScene;


		public TouchableFactory(ContainerNode roundScene)
		{
			_rootScene = roundScene;
		}

		public IRoundComponent Create(ComponentConfiguration configuration)
		{
			var buttons = new List<AbstractButtonNode>();

			for (int i = 0; i < configuration.Template.Count; i++)
			{
				// A value "Scene.Btn{0}" with count 3 gives "Scene.Btn0", "Scene.Btn1" and
				// "Scene.Btn2".
				string btnId = String.Format(configuration.Template.Value, i);
				AbstractButtonNode btn = CreateStaticButton(_rootScene, btnId);
				if (btn != null)
				{
					buttons.Add(btn);
				}
			}
			switch (configuration.Type)
			{
				case ComponentType.ButtonSet:
					return GetButtonComponent(buttons, configuration, _rootScene);
				
				case ComponentType.Share:
					return new ShareComponent(buttons.FirstOrDefault());
				
					
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Subclasses can override this to supply a different button-set component.
		/// </summary>
		protected virtual IButtonsComponent GetButtonComponent(List<AbstractButtonNode> buttons, ComponentConfiguration configuration, ContainerNode rootScene)
		{
			return new ButtonsComponent(buttons, configuration, rootScene);
		}

		private AbstractButtonNode CreateStaticButton(ContainerNode rootScene, string btnId)
		{
			var node = rootScene.FindByUniqueId(btnId, '.');
			return node as AbstractButtonNode;
		}
	}
}
