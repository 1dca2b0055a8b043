/*
 * A node with its subtree that also carries its text.
 */
namespace AutomationApi.API.Dto
{
    public class SceneTextContainerDto : SceneContainerDto
    {
        public string text;
    }
}
