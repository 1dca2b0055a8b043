namespace AutomationApi.API.Dto
{
    /// <summary>
    /// One node as the tests see it; the field names are the JSON names.
    /// </summary>
    public class SceneDto
    {
        public string id;
        public string type;
        public bool visible;
        public bool touchable;
        /// <summary>
        /// Ids of the node's active states, outermost first.
        /// </summary>
        public string[] states;
    }
}
