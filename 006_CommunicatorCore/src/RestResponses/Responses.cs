namespace Communicator.Core.RestResponses
{
    using System.Collections.Generic;

    /// <summary>
    /// Base response type. Result 0 means success, and Message carries the text for any other
    /// result.
    /// </summary>
    public class Response
    {
        public Response() { }
        public Response(int code, string message)
        {
            Result = code;
            Message = message;
        }
        public string Message { get; set; }

        public int Result { get; set; }

    }

    /// <summary>
    /// Response carrying user information.
    /// </summary>
    public class UserRestResponse : Response
    {
        public UserRestResponse()
            : base()
        {
        }

        public UserInfo UserInfo { get; set; }
    }
    /// <summary>
    /// Version request response
    /// </summary>
    public class VersionbRestResponse : Response
    {
        /// <summary>
        /// Creates instance of <see cref="VersionbRestResponse"/>
        /// </summary>
        public VersionbRestResponse() : base()
        {
        }

        public string Version { get; set; }
    }

    /// <summary>
    /// Properties request response
    /// </summary>
    public class ElementPropertiesRestResponse : Response
    {
        /// <summary>
        /// Creates instance of <see cref="ElementPropertiesRestResponse"/>
        /// </summary>
        public ElementPropertiesRestResponse() : base()
        {
        }

        /// <summary>
        /// Gets element properties
        /// </summary>
        public Dictionary<string,object> Properties { get; set; }
    }


    /// <summary>
    /// Find element request response
    /// </summary>
    public class ElementRestResponse:Response
    {
        /// <summary>
        /// Creates instance of <see cref="ElementRestResponse"/>
        /// </summary>
        public ElementRestResponse() : base() 
        {
        }

        /// <summary>
        /// Gets Path to find element in scene graph
        /// </summary>
        public SceneNode Node { get; set; }
    }

    /// <summary>
    /// Hierarchy request response
    /// </summary>
    public class HierarchyRestResponse : Response
    {
        /// <summary>
        /// Creates instance of <see cref="HierarchyRestResponse"/>
        /// </summary>
        public HierarchyRestResponse() : base()
        {
        }

        /// <summary>
        /// Gets root of the scene graph
        /// </summary>
        public SceneNode Root { get; set; }

        /// <summary>
        /// Injections as listed in the hierarchy response. This Injection type is separate from the
        /// Injection type in the Responses namespace.
        /// </summary>
        public Injection[] Injections { get; set; }
    }

    public class Injection
    {
        /// <summary>
        /// Unique injection id
        /// </summary>
        public System.Guid Id { get; set; }

        /// <summary>
        /// Injection display name
        /// </summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// Success is determined only by Result, whatever Message holds.
    /// </summary>
    public static class ResponseExtention
    {
        public static bool IsOk(this Response response)
        {
            return response.Result == 0;
        }
    }

    /// <summary>
    /// The same values are declared again in the Responses namespace. Keep the two enums matching
    /// if they are used interchangeably over the wire.
    /// </summary>
    public enum InjectionOperation
    {
        Repeat = 0,
        Cancel = 1,
    }
}
