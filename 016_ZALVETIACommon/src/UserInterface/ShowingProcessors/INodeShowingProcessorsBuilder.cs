/*
 * Declares a builder whose fade, scale and canvas steps each return the concrete builder for
 * chaining. Get produces the processors, and Reset is also available.
 */
namespace ZALVETIA.Common.UserInterface.ShowingProcessors
{
    public interface INodeShowingProcessorsBuilder
    {
        NodeShowingProcessorsBuilder WithFade(float fade);

        NodeShowingProcessorsBuilder WithScale();

        NodeShowingProcessorsBuilder WithCanvas();

        NodeShowingProcessors Get();

        void Reset();
    }
}
