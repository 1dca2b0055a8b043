/*
 * Mask model with a texture and source position; Nearest has no field of its own and is kept as
 * the BaseModelFlags.User bit in the inherited Flags, set or cleared by its setter.
 */
using Evtero.Graphics;

namespace Evtero.Models
{
    public class MaskModel : BaseTransformModel
    {
        public Texture2D MaskTexture;
        public Vector2D SourcePosition;

        public bool Nearest
        {
            get => (Flags & BaseModelFlags.User) != 0;
            set
            {
                if (value)
                {
                    Flags |= BaseModelFlags.User;
                }
                else
                {
                    Flags &= ~BaseModelFlags.User;
                }
            }
        }

        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.MaskModelTypeInt;
    }
}
