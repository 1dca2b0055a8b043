/*
 * A model that holds how vertex colours combine with the texture; new instances start with
 * Modulate, and IntType is read from the default models registrator.
 */
using Evtero.Graphics;
using Evtero.Models;

namespace Evtero.Models
{
    public class VertexColorModel : AbstractModel
    {
        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.VertexColorModelTypeInt;

        public TextureFunction TextureFunction;

        public VertexColorModel()
        {
            TextureFunction = TextureFunction.Modulate;
        }
    }
}
