namespace Communicator.Core.Responses
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Current scene hierarchy
    /// </summary>
    public class SceneHierarchy
    {

        /// <summary>
        /// Hierarchy with states information. States and sub-objects are filled only if options appropriate are set
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public SceneNode Root { get; set; }

        /// <summary>
        /// Injections present in parent scenes
        /// </summary>
        public Injection[] Injections { get; set; }

    }

    /// <summary>
    /// Identifies an injection by Guid so that it can later be repeated or cancelled with
    /// InjectionOperationCommand.
    /// </summary>
    public class Injection
    {
        /// <summary>
        /// Unique injection id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Injection display name
        /// </summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// Operation applied to an existing injection, chosen by its Id.
    /// </summary>
    public enum InjectionOperation
    {
        Repeat = 0,
        Cancel = 1,
        Inject = Repeat,
        Eject = Cancel,
    }
}
