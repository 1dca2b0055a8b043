namespace AutomationApi.API.Dto
{
    /// <summary>
    /// A node with its subtree.
    /// </summary>
    public class SceneContainerDto : SceneDto
    {
        public SceneContainerDto[] children;
    }
}
