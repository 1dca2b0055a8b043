namespace Communicator.Core.Commands
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Command to build current scene hierarchy 
    /// </summary>
    public class GetGameHierarchyCommand
    {
        /// <summary>
        /// The default All still leaves out VisibilityActual.
        /// </summary>
        public GetGameHierarchyCommand() { Filter = IncludeFilter.All; }

        public IncludeFilter Filter { get; set; }
    }
}
