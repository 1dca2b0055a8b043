using System.Collections.Generic;
using Evtero.Scene.V3;
using Evtero.Xml;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// The base interface for all container of <see cref="IOnceExecute"/>,
	/// describes the methods necessary for loading data form xml configuration, and uses generic sources(such as message, settings, scene, etc) for creating <see cref="IOnceExecute"/>
	/// </summary>
	public interface IExecuteContainer
	{
		/// <summary>
		/// Gets execute type
		/// </summary>
		ExecuteType Type { get; }

		/// <summary>
		/// Flag specified the mode of loading data required for execution
		/// if true then the execute container is called only one time and after this call it must save loaded data isteps to optimize its next execution
		/// if false then the container plans to load data from message and save them in message, thus initial assumtion is not necessary 
		/// </summary>
		bool IsInitial { get; set; }

		/// <summary>
		/// Gets the <see cref="IOnceExecute"/> to execute on the specified scene and context(message, configuration, etc)
		/// </summary>
		/// <param name="scene">The scene to get execute from</param>
		/// <param name="message">The round message for current round</param>
		/// <param name="resourceManager">The resource manager for action reuse or precreation</param>
		/// <returns>The action to execute</returns>
		IEnumerable<IOnceExecute> GetExecutor(ContainerNode scene, IRoundMessage message, IResourceManager resourceManager);



		/// <summary>
		/// Loads the execute data from node element
		/// </summary>
		/// <param name="element">The node to load the execute data from</param>
		void Load(XmlNode element);
	}
}
