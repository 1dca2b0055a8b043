namespace Communicator.Core.Commands
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Command to build current scene hierarchy 
    /// </summary>
    public class GetSceneHierarchyCommand
    {
    }
}
