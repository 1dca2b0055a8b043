/*
 * Declares the single operation that builds a MiniGameConfiguration.
 */
namespace MinigameEngine.Infrastructure.Configuration
{
    public interface IMiniGameConfigurationReader
    {
        MiniGameConfiguration Read();
    }
}
