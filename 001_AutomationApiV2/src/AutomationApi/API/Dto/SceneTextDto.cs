/*
 * A single node, without children, that also carries its text.
 */
namespace AutomationApi.API.Dto
{
    public class SceneTextDto : SceneDto
    {
        public string text;
    }
}
