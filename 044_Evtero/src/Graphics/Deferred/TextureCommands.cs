using Evtero.Utils;

namespace Evtero.Graphics.Deferred
{
    public struct TextureDataCreator : ICreator<TextureDataCommand>
    {
        public TextureDataCommand Create() => new();
    }

    public struct TextureSubDataCreator : ICreator<TextureSubDataCommand>
    {
        public TextureSubDataCommand Create() => new();
    }

    public struct GenerateMipsCreator : ICreator<GenerateMipsCommand>
    {
        public GenerateMipsCommand Create() => new();
    }

    /// <summary>
    /// A whole level of a 2D texture, or of one cube face when TextureCube is set. Count is 0 and
    /// BufferHandle empty when the level's storage is made without data.
    /// </summary>
    public class TextureDataCommand : AbstractDataCommand
    {
        public Texture2D Texture2D;
        public TextureCube TextureCube;
        public CubeMapFace Face;
        public int Level;

        public TextureDataCommand() : base(CommandType.TextureData)
        {
        }
    }

    /// <summary>
    /// A rectangle of one level of a 2D texture.
    /// </summary>
    public class TextureSubDataCommand : AbstractDataCommand
    {
        public Texture2D Texture2D;
        public int Level;
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public TextureSubDataCommand() : base(CommandType.TextureSubData)
        {
        }
    }

    public class GenerateMipsCommand : AbstractCommand
    {
        public Texture Texture;

        public GenerateMipsCommand() : base(CommandType.GenerateMips)
        {
        }
    }
}
