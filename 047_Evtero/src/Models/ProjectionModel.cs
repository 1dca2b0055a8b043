using Evtero.Graphics.States;

namespace Evtero.Models
{
    /// <summary>
    /// Per-node projection settings, stored without any derived state.
    /// </summary>
    public class ProjectionModel : AbstractModel
    {
        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.ProjectionModelTypeInt;
        public ProjectionDescription Description;        
    }
}
